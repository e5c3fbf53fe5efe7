// Stand-in for the runtime that the procedure's usings name and for SQL Server: a small working
// replacement with only the members the procedure calls. Here: the procedure base, the error
// mask, the server date and the event log.
using System;
using GeneXus.Application;

namespace GeneXus.Procedure
{
   public abstract class GXProcedure
   {
      protected IGxContext context;
      protected bool IsMain;

      public abstract void initialize( );

      /// <summary>
      /// The real runtime ends a main program's application here; a library has none to end.
      /// </summary>
      protected void exitApplication( )
      {
      }
   }
}

namespace GeneXus.Db
{
   [Flags]
   public enum GxErrorMask
   {
      GX_NOMASK = 0,
      GX_MASKLOOPLOCK = 1
   }
}

namespace GeneXus.Utils
{
   public static class DateTimeUtil
   {
      /// <summary>
      /// Today's date, without time, of the database's machine: with SQLite, this machine.
      /// </summary>
      public static DateTime ServerDate( IGxContext context, string dataStore )
      {
         return DateTime.Today;
      }
   }

   public static class GXUtil
   {
      /// <summary>Writes the source and the exception to standard error, the event log here.</summary>
      public static void SaveToEventLog( string source, Exception e )
      {
         Console.Error.WriteLine(source + ": " + e);
      }
   }
}
