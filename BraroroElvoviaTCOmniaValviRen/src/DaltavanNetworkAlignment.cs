/*
 * Copies link lengths, envelopes, geometries and free-flow speeds from the PostgreSQL network into
 * SQL Server when the task flag is set. ExecuteAsync calls AlignDaltavanNetwork, which wraps
 * AlignLinks in start and end logging and logs, then rethrows, any failure. AlignLinks reads every
 * link joined to its from and to nodes and bulk copies the rows into a freshly created
 * TmpArcTable. From that table it updates matching S_ARC rows and refills S_ARC_TT, drops the temp
 * table, and then rebuilds the native geometry column. All of this runs synchronously before
 * ExecuteAsync returns.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataAccess.PostgreSQL;
using Braroro.Elvovia.TC.Libs.DataAccess.SqlServerClient;
using Braroro.Elvovia.TC.Omnia.ValviRen.Config;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.ValviRen
{
    public class DaltavanNetworkAlignment : HostedServiceBase
    {
        private readonly IDaltavanNetworkAlignmentConfig config;
        /// <summary>
        /// Source of the link rows; its Database is set to Constants.Neo at the start of each
        /// alignment.
        /// </summary>
        private readonly IPostgreSqlLink postgreSqlLink;
        /// <summary>
        /// Target for the temp table, S_ARC and S_ARC_TT; its Database and CommandTimeout are set
        /// in AlignLinks before first use.
        /// </summary>
        private readonly ISqlServerLink sqlServerLink;

        public DaltavanNetworkAlignment(IDaltavanNetworkAlignmentConfig config, IPostgreSqlLink postgreSqlLink, ISqlServerLink sqlServerLink) :
            base()
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.postgreSqlLink = postgreSqlLink ?? throw new ArgumentNullException(nameof(postgreSqlLink));
            this.sqlServerLink = sqlServerLink ?? throw new ArgumentNullException(nameof(sqlServerLink));
        }

        /// <summary>
        /// The returned task is already complete because the whole alignment runs before the
        /// return; the cancellation token is not consulted, and a cleared flag skips all work.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.ActivateTask)
            {
                return Task.CompletedTask;
            }

            AlignDaltavanNetwork();
            return Task.CompletedTask;
        }

        private void AlignDaltavanNetwork()
        {
            try
            {
                Logger.Info("Start Network Align...");

                // Any failure while aligning links is logged with its stack and rethrown, so the
                // service fails instead of reporting a normal start.
                AlignLinks();

                Logger.Info("End Network Align");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
        }

        private void AlignLinks()
        {
            Logger.Info("Start Align Links...");

            // Query to get geometries in WKB binary format 
            string postgreSqlQuery = $@"SELECT L.id, L.length, N1.xcoordinate AS fx, N1.ycoordinate AS fy, N2.xcoordinate AS tx, 
                                                  N2.ycoordinate AS ty, ST_AsBinary(L.geom) AS geom, L.free_flow_speed
                                            FROM {"\"LINK\""} L
                                            INNER JOIN {"\"NODE\""} N1 ON N1.id = L.fromnodeno
                                            INNER JOIN {"\"NODE\""} N2 ON N2.id = L.tonodeno;";
            // The query returns one row per link whose from and to nodes both exist, since both
            // joins are inner; geometry comes back as WKB bytes so it can travel as varbinary and
            // be parsed later by SQL Server.
            postgreSqlLink.Database = Constants.Neo;
            sqlServerLink.Database = Constants.Mistic;
            // Zero is the ADO.NET value for no command timeout, set before the bulk copy and the
            // multi-statement updates over the full link set.
            sqlServerLink.CommandTimeout = 0;
            int count = 0;
            using (DataTable dtLinks = postgreSqlLink.ExecuteQuery(postgreSqlQuery))
            {
                // Kept outside the using block so the final log line can still report it after the
                // table is disposed.
                count = dtLinks.Rows.Count;
                Logger.Info($"Converting {count} Links...");

                // BulkCopy links geometries to SqlServer temp table
                Logger.Info("Creating TmpArcTable...");
                // The table is dropped if it exists because the later batch drops it only on
                // success, so a leftover from a failed run would make CREATE TABLE fail. Column
                // order matches the PostgreSQL select, and fx to ty are NOT NULL, so a link whose
                // node has a null coordinate makes the bulk copy fail.
                string sqlServerQuery = @"IF (EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'TmpArcTable'))
                                        BEGIN
                                        DROP TABLE TmpArcTable;
                                        END;
                                        CREATE TABLE TmpArcTable(
                                        [id] [varchar](32) NOT NULL,
                                        [length] [real] NULL,
                                        [fx] [float] NOT NULL,
                                        [fy] [float] NOT NULL,
                                        [tx] [float] NOT NULL,
                                        [ty] [float] NOT NULL,
                                        [geom] [varbinary](max) NULL,
                                        [free_flow_speed] [real] NULL);";
                sqlServerLink.ExecuteNonQuery(sqlServerQuery);

                Logger.Info("Inserting in TmpArcTable...");
                // The DataTable is renamed to match the temp table just created before it is
                // handed to BulkCopy.
                dtLinks.TableName = "TmpArcTable";
                sqlServerLink.BulkCopy(dtLinks);

                Logger.Info("Updating S_ARC Table...");
                // The envelope columns take the smaller and the larger of the from and to node
                // coordinates, whichever way the link runs. S_ARC_TT is emptied and refilled, so
                // vendor links missing from this import lose their row there.
                sqlServerQuery = @"UPDATE S_ARC SET 
                                      S_ARC.length = Temp.length,
                                      S_ARC.the_geom_Envelope_MinX = CASE WHEN Temp.fx < Temp.tx THEN Temp.fx ELSE Temp.tx END,
                                      S_ARC.the_geom_Envelope_MinY = CASE WHEN Temp.fy < Temp.ty THEN Temp.fy ELSE Temp.ty END,
                                      S_ARC.the_geom_Envelope_MaxX = CASE WHEN Temp.fx < Temp.tx THEN Temp.tx ELSE Temp.fx END,
                                      S_ARC.the_geom_Envelope_MaxY = CASE WHEN Temp.fy < Temp.ty THEN Temp.ty ELSE Temp.fy END,
                                      S_ARC.the_geom = Temp.geom 
                                      FROM S_ARC Prim
                                      INNER JOIN TmpArcTable Temp ON (Temp.id = Prim.id_arc_vendor);
                                      TRUNCATE TABLE S_ARC_TT;
                                      INSERT INTO S_ARC_TT (ID_ARC, length, speedMax)
                                      (SELECT A.id_Arc, TA.length, TA.free_flow_speed 
                                      FROM TmpArcTable TA
                                      INNER JOIN S_ARC A ON (TA.id = A.id_arc_vendor)
                                      );
                                      DROP TABLE TmpArcTable;";
                // Worked envelope case: a link from (5, 2) to (3, 4) gets MinX 3, MaxX 5, MinY 2,
                // MaxY 4. S_ARC rows whose id_arc_vendor has no temp row keep their old values.
                sqlServerLink.ExecuteNonQuery(sqlServerQuery);

                Logger.Info("Updating geometries...");
                // Parses the WKB in the_geom with SRID 4326 and applies MakeValid; this covers
                // every S_ARC row with a non-null the_geom, not only the ones updated above.
                sqlServerQuery = $@"UPDATE S_ARC SET the_geom_native = (geometry::STGeomFromWKB(the_geom, 4326)).MakeValid() WHERE the_geom is not null";
                sqlServerLink.ExecuteNonQuery(sqlServerQuery);
            }

            Logger.Info($"Converted {count} Links");

            Logger.Info("End Align Links");
        }
    }
}
