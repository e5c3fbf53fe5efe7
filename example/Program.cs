// A caller's part: annuls one expired batch inside the caller's own context.
using System;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Programs;

public static class Program
{
   public static int Main( string[] args )
   {
      long empresaId = 0, caeRucE = 0;
      short caeTcfe = 0;
      int caeDNro = 0;
      // All five arguments are required; the series (the fourth) stays text, so only the other
      // four are parsed. A wrong count or an unparsable number ends with exit code 2.
      if ( args.Length != 5 || !long.TryParse(args[0], out empresaId) || !long.TryParse(args[1], out caeRucE)
           || !short.TryParse(args[2], out caeTcfe) || !int.TryParse(args[4], out caeDNro) )
      {
         Console.Error.WriteLine("usage: example EmpresaId CAERucE CAETCFE CAESerie CAEDNro");
         Console.Error.WriteLine("the database is the SQLite file named by GX_CONNECTION_DEFAULT_DATASOURCE");
         return 2;
      }
      string caeSerie = args[3];
      IGxContext context = new GxContext();
      // Without this call the context has no store named Default, and the DataStoreProvider's
      // GetDataStore lookup of Default would throw.
      DataStoreUtil.LoadDataStores(context);
      // All five values go by ref, so the line below prints whatever the procedure left in them.
      new anula_1_cae_vencido(context).execute(ref empresaId, ref caeRucE, ref caeTcfe, ref caeSerie, ref caeDNro);
      Console.WriteLine($"EmpresaId={empresaId} CAERucE={caeRucE} CAETCFE={caeTcfe} CAESerie={caeSerie} CAEDNro={caeDNro} Gx_err={context.Gx_err}");
      // Disposes each store's connection; a transaction left open by the run is rolled back here,
      // not committed.
      context.CloseConnections();
      return 0;
   }
}
