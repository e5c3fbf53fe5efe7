// Stand-in for the runtime that the procedure's usings name and for SQL Server: a small working
// replacement on SQLite with only the members the procedure calls. Here: the data stores.
using System;
using System.Collections.Generic;
using GeneXus.Application;
using Microsoft.Data.Sqlite;

namespace GeneXus.Data
{
   public interface IGxDataStore
   {
      string Name { get; }
      string ConnectionString { get; set; }
      SmartCacheProvider SmartCacheProvider { get; }
      SqliteCommand CreateCommand( string sql );
      void Commit( );
      void Close( );
   }

   public class GxDataStore : IGxDataStore
   {
      private SqliteConnection connection;
      private SqliteTransaction transaction;

      public GxDataStore( string name, string connectionString )
      {
         Name = name;
         ConnectionString = connectionString;
      }

      public string Name { get; }
      public string ConnectionString { get; set; }
      public SmartCacheProvider SmartCacheProvider { get; } = new SmartCacheProvider();

      /// <summary>
      /// A command in the store's transaction. The connection opens at the first statement, which
      /// begins the transaction that Commit ends. BeginTransaction issues BEGIN IMMEDIATE and waits
      /// while another connection writes: that is the lock the select's UPDLOCK asks for.
      /// </summary>
      public SqliteCommand CreateCommand( string sql )
      {
         if ( connection == null )
         {
            connection = new SqliteConnection(ConnectionString);
            connection.Open();
         }
         if ( transaction == null )
         {
            transaction = connection.BeginTransaction();
         }
         SqliteCommand command = connection.CreateCommand();
         command.CommandText = sql;
         command.Transaction = transaction;
         return command;
      }

      public void Commit( )
      {
         transaction?.Commit();
         transaction = null;
      }

      /// <summary>
      /// Closes the connection; a transaction still open is rolled back.
      /// </summary>
      public void Close( )
      {
         transaction?.Dispose();
         transaction = null;
         connection?.Dispose();
         connection = null;
      }
   }

   public static class DataStoreUtil
   {
      /// <summary>
      /// Gives the context its data store Default, on the SQLite file that the environment
      /// variable GX_CONNECTION_DEFAULT_DATASOURCE names.
      /// </summary>
      public static void LoadDataStores( IGxContext context )
      {
         string dataSource = Environment.GetEnvironmentVariable("GX_CONNECTION_DEFAULT_DATASOURCE");
         ((GxContext)context).DataStores["Default"] = new GxDataStore("Default",
            new SqliteConnectionStringBuilder { DataSource = dataSource }.ToString());
      }
   }

   /// <summary>
   /// Records when each table was last changed.
   /// </summary>
   public class SmartCacheProvider
   {
      private readonly Dictionary<string, DateTime> updated = new Dictionary<string, DateTime>();

      public void SetUpdated( string table )
      {
         updated[table] = DateTime.Now;
      }
   }
}
