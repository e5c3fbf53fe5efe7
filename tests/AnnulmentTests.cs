/*
 * Each test builds a fresh SQLite database from schema.sql and points the process-wide setting at
 * it. It seeds batch rows in CAES and used-number rows in CAESCAESUtilizados, runs
 * anula_1_cae_vencido, and reads the tables back. The helpers query on connections of their own,
 * so they see only committed work. NewDatabase changes the setting that LoadDataStores reads, so a
 * context opens whichever database was made last before it; the submit test depends on that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using Xunit;

// The database setting is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AnnulmentTests
{
   private const long EmpresaId = 1, CAERucE = 219999990019;
   private const short CAETCFE = 101;
   private const string CAESerie = "A";
   private static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);

   /// <summary>A new database made from src/schema.sql, named by the runtime's setting.</summary>
   private static string NewDatabase( )
   {
      // A new GUID-named file per test keeps each test's rows apart.
      string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
      Query(path, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
      // Set only after the schema is written; every context loaded from now on opens this file,
      // until the next NewDatabase call.
      Environment.SetEnvironmentVariable("GX_CONNECTION_DEFAULT_DATASOURCE", path);
      return path;
   }

   /// <summary>Runs sql with values bound to @p0, @p1, … and returns its rows.</summary>
   private static List<object[]> Query( string db, string sql, params object[] values )
   {
      using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = db }.ToString());
      connection.Open();
      using SqliteCommand command = connection.CreateCommand();
      command.CommandText = sql;
      for ( int i = 0; i < values.Length; i++ )
      {
         // Values bind by position, e.g. AddBatch's eight values become @p0 to @p7. Inserts go
         // through here too and simply return no rows.
         command.Parameters.AddWithValue("@p" + i, values[i]);
      }
      var rows = new List<object[]>();
      using SqliteDataReader reader = command.ExecuteReader();
      while ( reader.Read() )
      {
         var row = new object[reader.FieldCount];
         reader.GetValues(row);
         rows.Add(row);
      }
      return rows;
   }

   private static void AddBatch( string db, int caeDNro, DateTime expiry, int lastUsed, int highest )
   {
      // VALUES is positional, so the arguments must follow the column order of [CAES] in
      // schema.sql.
      Query(db, "INSERT INTO [CAES] VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
            EmpresaId, CAERucE, CAETCFE, CAESerie, caeDNro, expiry, lastUsed, highest);
   }

   private static void AddUsed( string db, int caeDNro, int number )
   {
      // Seeded rows carry yesterday's date, state 'U' and 1, which differ from the 'A', today and
      // 0 that the first test expects from an annulment.
      Query(db, "INSERT INTO [CAESCAESUtilizados] VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 'U', 1)",
            EmpresaId, CAERucE, CAETCFE, CAESerie, caeDNro, Yesterday, number);
   }

   private static long LastUsed( string db, int caeDNro )
   {
      // Indexing [0][0] requires the batch row to exist; SQLite hands integers back as long.
      return (long)Query(db, "SELECT [CAEUAS] FROM [CAES] WHERE [CAEDNro] = @p0", caeDNro)[0][0];
   }

   private static long[] UsedNumbers( string db, int caeDNro )
   {
      return Query(db, "SELECT [CAEUtilizadoNro] FROM [CAESCAESUtilizados] WHERE [CAEDNro] = @p0 ORDER BY 1", caeDNro)
         .Select(row => (long)row[0]).ToArray();
   }

   private static long[] Range( int from, int to )
   {
      // Both bounds are inclusive: Range(41, 50) yields the ten numbers 41 to 50.
      return Enumerable.Range(from, to - from + 1).Select(n => (long)n).ToArray();
   }

   /// <summary>A context made as a main caller makes it.</summary>
   private static IGxContext NewCallersContext( )
   {
      IGxContext context = new GxContext();
      DataStoreUtil.LoadDataStores(context);
      return context;
   }

   /// <summary>Runs the procedure inside a caller's context, as the example does.</summary>
   private static IGxContext RunInCallersContext( int caeDNro )
   {
      IGxContext context = NewCallersContext();
      long empresaId = EmpresaId, caeRucE = CAERucE;
      short caeTcfe = CAETCFE;
      string caeSerie = CAESerie;
      new anula_1_cae_vencido(context).execute(ref empresaId, ref caeRucE, ref caeTcfe, ref caeSerie, ref caeDNro);
      context.CloseConnections();
      return context;
   }

   [Fact]
   public void OwnContextAnnulsTheUnusedNumbersOfAnExpiredBatch( )
   {
      string db = NewDatabase();
      // Expired yesterday with 40 of 50 used, so numbers 41 to 50 remain to annul.
      AddBatch(db, 1, Yesterday, 40, 50);
      long empresaId = EmpresaId, caeRucE = CAERucE;
      short caeTcfe = CAETCFE;
      string caeSerie = CAESerie;
      int caeDNro = 1;

      // Built with no caller's context; the rows must still land in db.
      new anula_1_cae_vencido().execute(ref empresaId, ref caeRucE, ref caeTcfe, ref caeSerie, ref caeDNro);

      List<object[]> rows = Query(db, "SELECT [CAEUtilizadoNro], [CAEUtilizadoEstado], [CAEUtilizadoFecha], "
         + "typeof([CAEUtilizadoSincronizado]), [CAEUtilizadoSincronizado] FROM [CAESCAESUtilizados] ORDER BY 1");
      Assert.Equal(Range(41, 50), rows.Select(row => (long)row[0]));
      Assert.All(rows, row =>
      {
         Assert.Equal("A", row[1]);
         Assert.Equal(DateTime.Today, DateTime.Parse((string)row[2]));
         // typeof checks the storage class, so a 0 stored as text or real would fail here.
         Assert.Equal("integer", row[3]);
         Assert.Equal(0L, row[4]);
      });
      // CAEUAS ends at the batch's highest number.
      Assert.Equal(50, LastUsed(db, 1));
      Assert.Equal((EmpresaId, CAERucE, CAETCFE, CAESerie, 1), (empresaId, caeRucE, caeTcfe, caeSerie, caeDNro));
   }

   [Fact]
   public void BatchesNotExpiredUsedUpOrMissingAreLeftAsTheyWere( )
   {
      string db = NewDatabase();
      // Batch 1 expires today, which does not yet count as expired; batch 2 is used up (40 of 50
      // would differ, here 50 of 50); batch 3 does not exist.
      AddBatch(db, 1, DateTime.Today, 40, 50);
      AddBatch(db, 2, Yesterday, 50, 50);

      Assert.Equal(0, RunInCallersContext(1).Gx_err);
      Assert.Equal(0, RunInCallersContext(2).Gx_err);
      Assert.Equal(0, RunInCallersContext(3).Gx_err);

      Assert.Empty(Query(db, "SELECT * FROM [CAESCAESUtilizados]"));
      Assert.Equal(40, LastUsed(db, 1));
      Assert.Equal(50, LastUsed(db, 2));
      Assert.Equal(2, Query(db, "SELECT * FROM [CAES]").Count);
   }

   [Fact]
   public void ANumberAlreadyUsedDoesNotStopTheLoopAndGxErrFollowsTheLastNumber( )
   {
      string db = NewDatabase();
      AddBatch(db, 1, Yesterday, 40, 50);
      // Number 50 is already taken in batch 1 and 45 in batch 2, so those inserts are refused with
      // status 1.
      AddUsed(db, 1, 50);
      AddBatch(db, 2, Yesterday, 40, 50);
      AddUsed(db, 2, 45);

      // Batch 1's refused number is its last, so Gx_err stays 1; in batch 2, numbers 46 to 50
      // succeed after the refused 45 and Gx_err returns to 0.
      Assert.Equal(1, RunInCallersContext(1).Gx_err);
      Assert.Equal(0, RunInCallersContext(2).Gx_err);

      foreach ( int caeDNro in new[] { 1, 2 } )
      {
         // The refused insert stops neither the loop nor the update of CAEUAS.
         Assert.Equal(Range(41, 50), UsedNumbers(db, caeDNro));
         Assert.Equal(50, LastUsed(db, caeDNro));
      }
   }

   [Fact]
   public void SubmitAnnulsInTheCallersDatabase( )
   {
      string callers = NewDatabase();
      AddBatch(callers, 1, Yesterday, 40, 50);
      IGxContext context = NewCallersContext();
      // Made after the caller's context, so the setting now names other; the asserts below show
      // the run still writes to callers.
      string other = NewDatabase();
      AddBatch(other, 1, Yesterday, 40, 50);
      long empresaId = EmpresaId, caeRucE = CAERucE;
      short caeTcfe = CAETCFE;
      string caeSerie = CAESerie;
      int caeDNro = 1;

      new anula_1_cae_vencido(context).executeSubmit(ref empresaId, ref caeRucE, ref caeTcfe, ref caeSerie, ref caeDNro);

      Assert.Equal((EmpresaId, CAERucE, CAETCFE, CAESerie, 1), (empresaId, caeRucE, caeTcfe, caeSerie, caeDNro));
      // Polls every 20 ms for up to five seconds, so work that completes after executeSubmit
      // returns is still seen.
      DateTime deadline = DateTime.Now.AddSeconds(5);
      while ( LastUsed(callers, 1) != 50 && DateTime.Now < deadline )
      {
         Thread.Sleep(20);
      }
      Assert.Equal(Range(41, 50), UsedNumbers(callers, 1));
      Assert.Equal(50, LastUsed(callers, 1));
      Assert.Empty(UsedNumbers(other, 1));
      Assert.Equal(40, LastUsed(other, 1));
   }

   [Fact]
   public void UdpKeysWithTheObjectsOwnNumberAndReturnsIt( )
   {
      string db = NewDatabase();
      // Numbered 0, because executeUdp takes no CAEDNro; the asserts show that batch 0 is the one
      // annulled.
      AddBatch(db, 0, Yesterday, 40, 50);
      IGxContext context = NewCallersContext();
      long empresaId = EmpresaId, caeRucE = CAERucE;
      short caeTcfe = CAETCFE;
      string caeSerie = CAESerie;

      Assert.Equal(0, new anula_1_cae_vencido(context).executeUdp(ref empresaId, ref caeRucE, ref caeTcfe, ref caeSerie));

      // Closes the caller's store before its file is read.
      context.CloseConnections();
      Assert.Equal(Range(41, 50), UsedNumbers(db, 0));
      Assert.Equal(50, LastUsed(db, 0));
   }
}
