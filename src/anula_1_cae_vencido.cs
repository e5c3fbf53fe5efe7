/*
 * For one row of table CAES, picked by five key values, checks whether its CAEFVD date is earlier
 * than the server's current date. If it is, inserts one CAESCAESUtilizados row with state "A" for
 * every number from CAEUAS+1 through CAEHNro, then moves CAEUAS up to CAEHNro. Each entry point
 * copies the key into fields, calls initialize to build the cursor buffers, and runs
 * executePrivate. executePrivate reads the row under an update lock, does the inserts, writes
 * CAEUAS back and ends in cleanup, which commits. The helper class anula_1_cae_vencido__default
 * holds the SQL for the three cursors and binds their parameters and results by position.
 */
using System;
using System.Data;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Db;
using GeneXus.Procedure;
using GeneXus.Utils;
namespace GeneXus.Programs {
   public class anula_1_cae_vencido : GXProcedure
   {
      /// <summary>
      /// Standalone construction creates its own context and loads the data stores. IsMain is set
      /// to true so cleanup closes the connections this instance opened.
      /// </summary>
      public anula_1_cae_vencido( )
      {
         context = new GxContext( ) ;
         DataStoreUtil.LoadDataStores( context);
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("Classic");
      }

      /// <summary>
      /// Runs inside a caller's context. IsMain stays false so cleanup commits but leaves the
      /// caller's connections open.
      /// </summary>
      public anula_1_cae_vencido( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      /// <summary>
      /// Synchronous entry point. The key values go in and come back through the ref parameters,
      /// but executePrivate never changes them, so callers get back what they passed.
      /// </summary>
      public void execute( ref long aP0_EmpresaId ,
                           ref long aP1_CAERucE ,
                           ref short aP2_CAETCFE ,
                           ref string aP3_CAESerie ,
                           ref int aP4_CAEDNro )
      {
         this.A1EmpresaId = aP0_EmpresaId;
         this.A141CAERucE = aP1_CAERucE;
         this.A142CAETCFE = aP2_CAETCFE;
         this.A143CAESerie = aP3_CAESerie;
         this.A144CAEDNro = aP4_CAEDNro;
         initialize();
         executePrivate();
         aP0_EmpresaId=this.A1EmpresaId;
         aP1_CAERucE=this.A141CAERucE;
         aP2_CAETCFE=this.A142CAETCFE;
         aP3_CAESerie=this.A143CAESerie;
         aP4_CAEDNro=this.A144CAEDNro;
      }

      /// <summary>
      /// Takes the fifth key value from the aP4_CAEDNro field rather than from an argument, and
      /// returns A144CAEDNro once the run has finished.
      /// </summary>
      public int executeUdp( ref long aP0_EmpresaId ,
                             ref long aP1_CAERucE ,
                             ref short aP2_CAETCFE ,
                             ref string aP3_CAESerie )
      {
         this.A1EmpresaId = aP0_EmpresaId;
         this.A141CAERucE = aP1_CAERucE;
         this.A142CAETCFE = aP2_CAETCFE;
         this.A143CAESerie = aP3_CAESerie;
         this.A144CAEDNro = aP4_CAEDNro;
         initialize();
         executePrivate();
         aP0_EmpresaId=this.A1EmpresaId;
         aP1_CAERucE=this.A141CAERucE;
         aP2_CAETCFE=this.A142CAETCFE;
         aP3_CAESerie=this.A143CAESerie;
         aP4_CAEDNro=this.A144CAEDNro;
         return A144CAEDNro ;
      }

      /// <summary>
      /// Builds a separate instance sharing this context's submit configuration and queues its run
      /// on the thread pool. The values copied back into the ref parameters are read right after
      /// queueing, without waiting for the run to finish.
      /// </summary>
      public void executeSubmit( ref long aP0_EmpresaId ,
                                 ref long aP1_CAERucE ,
                                 ref short aP2_CAETCFE ,
                                 ref string aP3_CAESerie ,
                                 ref int aP4_CAEDNro )
      {
         anula_1_cae_vencido objanula_1_cae_vencido;
         objanula_1_cae_vencido = new anula_1_cae_vencido();
         objanula_1_cae_vencido.A1EmpresaId = aP0_EmpresaId;
         objanula_1_cae_vencido.A141CAERucE = aP1_CAERucE;
         objanula_1_cae_vencido.A142CAETCFE = aP2_CAETCFE;
         objanula_1_cae_vencido.A143CAESerie = aP3_CAESerie;
         objanula_1_cae_vencido.A144CAEDNro = aP4_CAEDNro;
         objanula_1_cae_vencido.context.SetSubmitInitialConfig(context);
         objanula_1_cae_vencido.initialize();
         System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( executePrivateCatch ),objanula_1_cae_vencido);
         aP0_EmpresaId=objanula_1_cae_vencido.A1EmpresaId;
         aP1_CAERucE=objanula_1_cae_vencido.A141CAERucE;
         aP2_CAETCFE=objanula_1_cae_vencido.A142CAETCFE;
         aP3_CAESerie=objanula_1_cae_vencido.A143CAESerie;
         aP4_CAEDNro=objanula_1_cae_vencido.A144CAEDNro;
      }

      /// <summary>
      /// Thread-pool callback: any exception from the run is written to the event log under
      /// "Design" before it is rethrown.
      /// </summary>
      private void executePrivateCatch( object stateInfo )
      {
         try
         {
            ((anula_1_cae_vencido)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog("Design", e);
            throw e ;
         }
      }

      private void executePrivate( )
      {
         /* Using cursor P009E2 */
         pr_default.execute(0, new Object[] {A1EmpresaId, A141CAERucE, A142CAETCFE, A143CAESerie, A144CAEDNro});
         // Loops while cursor 0 does not report status 101. The break at the end means at most one
         // CAES row is handled.
         while ( (pr_default.getStatus(0) != 101) )
         {
            A148CAEFVD = P009E2_A148CAEFVD[0];
            A149CAEUAS = P009E2_A149CAEUAS[0];
            A145CAEHNro = P009E2_A145CAEHNro[0];
            // Only when CAEFVD is strictly before the server's date are the remaining numbers
            // written out. For a row dated today or later, only the update below runs, and it
            // stores back the unchanged CAEUAS.
            if ( A148CAEFVD < DateTimeUtil.ServerDate( context, "DEFAULT") )
            {
               // The first number to insert is saved before A149CAEUAS is overwritten. Example:
               // CAEUAS 5 and CAEHNro 8 insert numbers 6, 7 and 8, then store 8. When CAEUAS
               // already equals CAEHNro, the loop starts at 9 and inserts nothing.
               AV8CAEUAS = A149CAEUAS+1;
               A149CAEUAS = A145CAEHNro;
               AV9i = AV8CAEUAS;
               while ( AV9i <= A145CAEHNro )
               {
                  // Each inserted row carries the server date, the current number, state "A" and a
                  // false flag. Because the null indicator is false, the flag is sent as a real
                  // value and not as SQL NULL.
                  A151CAEUtilizadoFecha = DateTimeUtil.ServerDate( context, "DEFAULT");
                  A152CAEUtilizadoNro = AV9i;
                  A153CAEUtilizadoEstado = "A";
                  A413CAEUtilizadoSincronizado = false;
                  n413CAEUtilizadoSincronizado = false;
                  /* Using cursor P009E3 */
                  pr_default.execute(1, new Object[] {A1EmpresaId, A141CAERucE, A142CAETCFE, A143CAESerie, A144CAEDNro, A151CAEUtilizadoFecha, A152CAEUtilizadoNro, A153CAEUtilizadoEstado, n413CAEUtilizadoSincronizado, A413CAEUtilizadoSincronizado});
                  pr_default.close(1);
                  // Flags the CAESCAESUtilizados table as changed in the data store's smart cache
                  // after every insert.
                  dsDefault.SmartCacheProvider.SetUpdated("CAESCAESUtilizados");
                  // Status 1 from the insert cursor sets Gx_err and the "GXM_noupdate" message.
                  // Each pass overwrites these, so only the last insert's outcome remains when the
                  // loop ends.
                  if ( (pr_default.getStatus(1) == 1) )
                  {
                     context.Gx_err = 1;
                     Gx_emsg = context.GetMessage( "GXM_noupdate", "");
                  }
                  else
                  {
                     context.Gx_err = 0;
                     Gx_emsg = "";
                  }
                  AV9i = AV9i+1;
               }
            }
            /* Using cursor P009E4 */
            pr_default.execute(2, new Object[] {A149CAEUAS, A1EmpresaId, A141CAERucE, A142CAETCFE, A143CAESerie, A144CAEDNro});
            pr_default.close(2);
            dsDefault.SmartCacheProvider.SetUpdated("CAES");
            break;
         }
         pr_default.close(0);
         // Commits and releases resources on every path, including when no CAES row matched the
         // key.
         this.cleanup();
      }

      public void cleanup( )
      {
         // Commits the inserts and the update together under this procedure's name.
         context.CommitDataStores("Anula_1_CAE_Vencido");
         CloseOpenCursors();
         if ( IsMain )
         {
            context.CloseConnections();
         }
         // Ends the procedure's run after commit and cursor close.
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      public override void initialize( )
      {
         // One-element arrays that cursor 0 fills through getResults. Their order in the
         // DataStoreProvider registration must match the buf indexes used there.
         P009E2_A1EmpresaId = new long[1] ;
         P009E2_A141CAERucE = new long[1] ;
         P009E2_A142CAETCFE = new short[1] ;
         P009E2_A143CAESerie = new string[] {""} ;
         P009E2_A144CAEDNro = new int[1] ;
         P009E2_A148CAEFVD = new DateTime[] {DateTime.MinValue} ;
         P009E2_A149CAEUAS = new int[1] ;
         P009E2_A145CAEHNro = new int[1] ;
         A148CAEFVD = DateTime.MinValue;
         A151CAEUtilizadoFecha = DateTime.MinValue;
         A153CAEUtilizadoEstado = "";
         Gx_emsg = "";
         // Registers the three cursors in the order they are executed by index: 0 reads, 1
         // inserts, 2 updates. Only cursor 0 has output buffers.
         pr_default = new DataStoreProvider(context, new anula_1_cae_vencido__default(),
            new Object[][] {
                new Object[] {
               P009E2_A1EmpresaId, P009E2_A141CAERucE, P009E2_A142CAETCFE, P009E2_A143CAESerie, P009E2_A144CAEDNro, P009E2_A148CAEFVD, P009E2_A149CAEUAS, P009E2_A145CAEHNro
               }
               , new Object[] {
               }
               , new Object[] {
               }
            }
         );
         context.Gx_err = 0;
      }

      private short A142CAETCFE ;
      private int A144CAEDNro ;
      private int A149CAEUAS ;
      private int A145CAEHNro ;
      private int AV8CAEUAS ;
      private int AV9i ;
      private int A152CAEUtilizadoNro ;
      private long A1EmpresaId ;
      private long A141CAERucE ;
      private string Gx_emsg ;
      private DateTime A148CAEFVD ;
      private DateTime A151CAEUtilizadoFecha ;
      private bool A413CAEUtilizadoSincronizado ;
      /// <summary>
      /// Null indicator for A413CAEUtilizadoSincronizado. When true, setParameters binds SQL NULL
      /// for that column instead of the bool value.
      /// </summary>
      private bool n413CAEUtilizadoSincronizado ;
      private string A143CAESerie ;
      private string A153CAEUtilizadoEstado ;
      private IGxDataStore dsDefault ;
      /// <summary>
      /// Only read by executeUdp, which has no fifth parameter of its own.
      /// </summary>
      private int aP4_CAEDNro ;
      private IDataStoreProvider pr_default ;
      private long[] P009E2_A1EmpresaId ;
      private long[] P009E2_A141CAERucE ;
      private short[] P009E2_A142CAETCFE ;
      private string[] P009E2_A143CAESerie ;
      private int[] P009E2_A144CAEDNro ;
      private DateTime[] P009E2_A148CAEFVD ;
      private int[] P009E2_A149CAEUAS ;
      private int[] P009E2_A145CAEHNro ;
   }

   public class anula_1_cae_vencido__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         ,new UpdateCursor(def[1])
         ,new UpdateCursor(def[2])
       };
    }

    /// <summary>
    /// Static, so the definitions are built on first use by any instance and then shared.
    /// </summary>
    private static CursorDef[] def;
    private void cursorDefinitions( )
    {
       if ( def == null )
       {
          Object[] prmP009E2 ;
          // Each entry gives a parameter's name, SQL type, size and scale. The order matches the
          // placeholders in the SQL text and the positions bound in setParameters.
          prmP009E2 = new Object[] {
          new Object[] {"@EmpresaId",SqlDbType.Decimal,10,0} ,
          new Object[] {"@CAERucE",SqlDbType.Decimal,12,0} ,
          new Object[] {"@CAETCFE",SqlDbType.SmallInt,3,0} ,
          new Object[] {"@CAESerie",SqlDbType.Char,50,0} ,
          new Object[] {"@CAEDNro",SqlDbType.Int,8,0}
          } ;
          Object[] prmP009E3 ;
          prmP009E3 = new Object[] {
          new Object[] {"@EmpresaId",SqlDbType.Decimal,10,0} ,
          new Object[] {"@CAERucE",SqlDbType.Decimal,12,0} ,
          new Object[] {"@CAETCFE",SqlDbType.SmallInt,3,0} ,
          new Object[] {"@CAESerie",SqlDbType.Char,50,0} ,
          new Object[] {"@CAEDNro",SqlDbType.Int,8,0} ,
          new Object[] {"@CAEUtilizadoFecha",SqlDbType.DateTime,8,0} ,
          new Object[] {"@CAEUtilizadoNro",SqlDbType.Int,8,0} ,
          new Object[] {"@CAEUtilizadoEstado",SqlDbType.Char,1,0} ,
          new Object[] {"@CAEUtilizadoSincronizado",SqlDbType.Bit,4,0}
          } ;
          Object[] prmP009E4 ;
          prmP009E4 = new Object[] {
          new Object[] {"@CAEUAS",SqlDbType.Int,8,0} ,
          new Object[] {"@EmpresaId",SqlDbType.Decimal,10,0} ,
          new Object[] {"@CAERucE",SqlDbType.Decimal,12,0} ,
          new Object[] {"@CAETCFE",SqlDbType.SmallInt,3,0} ,
          new Object[] {"@CAESerie",SqlDbType.Char,50,0} ,
          new Object[] {"@CAEDNro",SqlDbType.Int,8,0}
          } ;
          // P009E2 selects with UPDLOCK so a second run on the same key waits until this one
          // commits. P009E3 and P009E4 are the insert and the update used inside the loop.
          def= new CursorDef[] {
              new CursorDef("P009E2", "SELECT [EmpresaId], [CAERucE], [CAETCFE], [CAESerie], [CAEDNro], [CAEFVD], [CAEUAS], [CAEHNro] FROM [CAES] WITH (UPDLOCK) WHERE [EmpresaId] = @EmpresaId and [CAERucE] = @CAERucE and [CAETCFE] = @CAETCFE and [CAEDNro] = @CAEDNro and [CAESerie] = @CAESerie ORDER BY [EmpresaId], [CAERucE], [CAETCFE], [CAESerie], [CAEDNro]  OPTION (OPTIMIZE FOR (@CAEDNro = 1,@CAERucE = 219999990019, @CAETCFE = 101)) ",true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP009E2,1, 0,true,false )
             ,new CursorDef("P009E3", "INSERT INTO [CAESCAESUtilizados]([EmpresaId], [CAERucE], [CAETCFE], [CAESerie], [CAEDNro], [CAEUtilizadoFecha], [CAEUtilizadoNro], [CAEUtilizadoEstado], [CAEUtilizadoSincronizado]) VALUES(@EmpresaId, @CAERucE, @CAETCFE, @CAESerie, @CAEDNro, @CAEUtilizadoFecha, @CAEUtilizadoNro, @CAEUtilizadoEstado, @CAEUtilizadoSincronizado)", GxErrorMask.GX_NOMASK,prmP009E3)
             ,new CursorDef("P009E4", "UPDATE [CAES] SET [CAEUAS]=@CAEUAS  WHERE [EmpresaId] = @EmpresaId and [CAERucE] = @CAERucE and [CAETCFE] = @CAETCFE and [CAESerie] = @CAESerie and [CAEDNro] = @CAEDNro", GxErrorMask.GX_NOMASK,prmP009E4)
          };
       }
    }

    public void getResults( int cursor ,
                            IFieldGetter rslt ,
                            Object[] buf )
    {
       switch ( cursor )
       {
             // Columns 1 to 8 of the SELECT go, in order, into the eight buffers registered for
             // cursor 0. The series is read at a width of 50, matching its Char(50) parameter.
             case 0 :
                ((long[]) buf[0])[0] = rslt.getLong(1);
                ((long[]) buf[1])[0] = rslt.getLong(2);
                ((short[]) buf[2])[0] = rslt.getShort(3);
                ((string[]) buf[3])[0] = rslt.getString(4, 50);
                ((int[]) buf[4])[0] = rslt.getInt(5);
                ((DateTime[]) buf[5])[0] = rslt.getGXDate(6);
                ((int[]) buf[6])[0] = rslt.getInt(7);
                ((int[]) buf[7])[0] = rslt.getInt(8);
                return;
    }
 }

    public void setParameters( int cursor ,
                               IFieldSetter stmt ,
                               Object[] parms )
    {
       switch ( cursor )
       {
             case 0 :
                // Binds the five key values to the WHERE placeholders of cursor 0 in the order
                // they were passed to execute.
                stmt.SetParameter(1, (long)parms[0]);
                stmt.SetParameter(2, (long)parms[1]);
                stmt.SetParameter(3, (short)parms[2]);
                stmt.SetParameter(4, (string)parms[3]);
                stmt.SetParameter(5, (int)parms[4]);
                return;
             case 1 :
                stmt.SetParameter(1, (long)parms[0]);
                stmt.SetParameter(2, (long)parms[1]);
                stmt.SetParameter(3, (short)parms[2]);
                stmt.SetParameter(4, (string)parms[3]);
                stmt.SetParameter(5, (int)parms[4]);
                stmt.SetParameter(6, (DateTime)parms[5]);
                stmt.SetParameter(7, (int)parms[6]);
                stmt.SetParameter(8, (string)parms[7]);
                // parms[8] is the null indicator and parms[9] the value. Only one of the two is
                // bound to position 9.
                if ( (bool)parms[8] )
                {
                   stmt.setNull( 9 , SqlDbType.Bit );
                }
                else
                {
                   stmt.SetParameter(9, (bool)parms[9]);
                }
                return;
             case 2 :
                // CAEUAS is bound first because it is the first placeholder in the UPDATE, ahead
                // of the five key values in its WHERE clause.
                stmt.SetParameter(1, (int)parms[0]);
                stmt.SetParameter(2, (long)parms[1]);
                stmt.SetParameter(3, (long)parms[2]);
                stmt.SetParameter(4, (short)parms[3]);
                stmt.SetParameter(5, (string)parms[4]);
                stmt.SetParameter(6, (int)parms[5]);
                return;
       }
    }

}

}
