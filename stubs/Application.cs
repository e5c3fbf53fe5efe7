// Stand-in for the runtime that the procedure's usings name and for SQL Server: a small working
// replacement on SQLite with only the members the procedure calls. Here: the context.
using System;
using System.Collections.Generic;
using GeneXus.Data;

namespace GeneXus.Application
{
   public interface IGxContext
   {
      short Gx_err { get; set; }
      IGxDataStore GetDataStore( string name );
      void SetDefaultTheme( string theme );
      void SetSubmitInitialConfig( IGxContext caller );
      string GetMessage( string id, string language );
      void CommitDataStores( string name );
      void CloseConnections( );
   }

   public class GxContext : IGxContext
   {
      private static readonly Dictionary<string, string> messages = new Dictionary<string, string> {
         { "GXM_noupdate", "The database refused the record: it was not saved." } };
      internal readonly Dictionary<string, IGxDataStore> DataStores = new Dictionary<string, IGxDataStore>(StringComparer.OrdinalIgnoreCase);

      public short Gx_err { get; set; }

      public IGxDataStore GetDataStore( string name )
      {
         return DataStores[name];
      }

      /// <summary>
      /// Themes style screens, and a procedure has none.
      /// </summary>
      public void SetDefaultTheme( string theme )
      {
      }

      /// <summary>
      /// Points this context's data stores at the databases of the caller's stores of the same name.
      /// </summary>
      public void SetSubmitInitialConfig( IGxContext caller )
      {
         foreach ( IGxDataStore store in DataStores.Values )
         {
            store.ConnectionString = caller.GetDataStore(store.Name).ConnectionString;
         }
      }

      /// <summary>
      /// The text of a message id; the language is ignored, and an unknown id comes back as itself.
      /// </summary>
      public string GetMessage( string id, string language )
      {
         return messages.TryGetValue(id, out string text) ? text : id;
      }

      /// <summary>
      /// Commits every data store's open transaction; the name is the committing object's.
      /// </summary>
      public void CommitDataStores( string name )
      {
         foreach ( IGxDataStore store in DataStores.Values )
         {
            store.Commit();
         }
      }

      public void CloseConnections( )
      {
         foreach ( IGxDataStore store in DataStores.Values )
         {
            store.Close();
         }
      }
   }
}
