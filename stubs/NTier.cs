// Stand-in for the runtime that the procedure's usings name and for SQL Server: a small working
// replacement on SQLite with only the members the procedure calls. Here: the cursors and the
// provider that runs them.
using System;
using System.Data;
using System.Text.RegularExpressions;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Db;
using Microsoft.Data.Sqlite;

namespace GeneXus.Data.NTier
{
   public interface IDataStoreHelper
   {
      ICursor[] getCursors( );
      void getResults( int cursor, IFieldGetter rslt, Object[] buf );
      void setParameters( int cursor, IFieldSetter stmt, Object[] parms );
   }

   public abstract class DataStoreHelperBase
   {
   }

   public interface IDataStoreProvider
   {
      void execute( int cursor, Object[] parms );
      int getStatus( int cursor );
      void close( int cursor );
   }

   public interface IFieldGetter
   {
      long getLong( int column );
      short getShort( int column );
      string getString( int column, int length );
      int getInt( int column );
      DateTime getGXDate( int column );
   }

   public interface IFieldSetter
   {
      void SetParameter( int index, object value );
      void setNull( int index, SqlDbType type );
   }

   public class CursorDef
   {
      /// <summary>
      /// The flags and numbers tune the real runtime's cursor; the stand-in needs none of them.
      /// </summary>
      public CursorDef( string name, string sql, bool flag1, GxErrorMask errorMask, bool flag2, IDataStoreHelper helper,
                        Object[] parms, int number1, int number2, bool flag3, bool flag4 ) : this(name, sql, errorMask, parms)
      {
      }

      public CursorDef( string name, string sql, GxErrorMask errorMask, Object[] parms )
      {
         Sql = sql;
         Parms = parms;
      }

      public string Sql { get; }
      /// <summary>{ "@Name", SqlDbType, length, decimals } for each parameter, in order.</summary>
      public Object[] Parms { get; }
   }

   public interface ICursor
   {
      CursorDef Def { get; }
   }

   public abstract class Cursor : ICursor
   {
      protected Cursor( CursorDef def )
      {
         Def = def;
      }

      public CursorDef Def { get; }
   }

   /// <summary>A select; its first row fills the buffers.</summary>
   public class ForEachCursor : Cursor
   {
      public ForEachCursor( CursorDef def ) : base(def)
      {
      }
   }

   /// <summary>An insert, update or delete.</summary>
   public class UpdateCursor : Cursor
   {
      public UpdateCursor( CursorDef def ) : base(def)
      {
      }
   }

   /// <summary>
   /// Runs a helper's cursors on the context's data store Default. Status: 0 done, 101 no row,
   /// 1 an insert refused by a primary key or unique key.
   /// </summary>
   public class DataStoreProvider : IDataStoreProvider
   {
      // SQL Server's lock hint and query hint, which SQLite does not take.
      private static readonly Regex sqlServerOnly = new Regex(@"\s+WITH \(UPDLOCK\)|\s+OPTION \(.*\)\s*$");
      private const int SQLITE_CONSTRAINT_PRIMARYKEY = 1555, SQLITE_CONSTRAINT_UNIQUE = 2067;
      private readonly IGxDataStore dataStore;
      private readonly IDataStoreHelper helper;
      private readonly ICursor[] cursors;
      private readonly Object[][] buffers;
      private readonly int[] status;

      public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
      {
         dataStore = context.GetDataStore("Default");
         this.helper = helper;
         this.buffers = buffers;
         cursors = helper.getCursors();
         status = new int[cursors.Length];
      }

      public void execute( int cursor, Object[] parms )
      {
         CursorDef def = cursors[cursor].Def;
         using ( SqliteCommand command = dataStore.CreateCommand(sqlServerOnly.Replace(def.Sql, "")) )
         {
            helper.setParameters(cursor, new FieldSetter(command, def.Parms), parms);
            if ( cursors[cursor] is ForEachCursor )
            {
               using ( SqliteDataReader reader = command.ExecuteReader() )
               {
                  status[cursor] = reader.Read() ? 0 : 101;
                  if ( status[cursor] == 0 )
                  {
                     helper.getResults(cursor, new FieldGetter(reader), buffers[cursor]);
                  }
               }
               return;
            }
            try
            {
               command.ExecuteNonQuery();
               status[cursor] = 0;
            }
            catch ( SqliteException e ) when ( e.SqliteExtendedErrorCode == SQLITE_CONSTRAINT_PRIMARYKEY
                                               || e.SqliteExtendedErrorCode == SQLITE_CONSTRAINT_UNIQUE )
            {
               status[cursor] = 1;
            }
         }
      }

      public int getStatus( int cursor )
      {
         return status[cursor];
      }

      /// <summary>
      /// Nothing stays open between calls: execute reads its row and disposes its command.
      /// </summary>
      public void close( int cursor )
      {
      }

      /// <summary>Binds parameter i (from 1) to the i-th name of the cursor's parm list.</summary>
      private class FieldSetter : IFieldSetter
      {
         private readonly SqliteCommand command;
         private readonly Object[] parms;

         public FieldSetter( SqliteCommand command, Object[] parms )
         {
            this.command = command;
            this.parms = parms;
         }

         public void SetParameter( int index, object value )
         {
            command.Parameters.AddWithValue((string)((Object[])parms[index - 1])[0], value);
         }

         public void setNull( int index, SqlDbType type )
         {
            SetParameter(index, DBNull.Value);
         }
      }

      /// <summary>Reads column i (from 1) of the current row.</summary>
      private class FieldGetter : IFieldGetter
      {
         private readonly SqliteDataReader reader;

         public FieldGetter( SqliteDataReader reader )
         {
            this.reader = reader;
         }

         public long getLong( int column )
         {
            return reader.GetInt64(column - 1);
         }

         public short getShort( int column )
         {
            return reader.GetInt16(column - 1);
         }

         public string getString( int column, int length )
         {
            return reader.GetString(column - 1);
         }

         public int getInt( int column )
         {
            return reader.GetInt32(column - 1);
         }

         public DateTime getGXDate( int column )
         {
            return reader.GetDateTime(column - 1).Date;
         }
      }
   }
}
