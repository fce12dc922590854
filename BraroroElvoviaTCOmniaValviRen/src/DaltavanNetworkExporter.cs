/*
 * Writes the network out as GeoJSON files in the configured export folder when the task flag is
 * set. ExecuteAsync creates the folder, moves the area file in, and then writes nodes, links and
 * turns in that order. Each step runs synchronously, so a failure stops the later ones. The node,
 * link and turn queries each ask PostgreSQL for a single FeatureCollection as one scalar, with
 * geometry from ST_AsGeoJSON and a fixed column list as properties. Table names come from config
 * and pass through QuoteIdentifier before being placed in the SQL.
 */
using Braroro.Elvovia.Libs.IO;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataAccess.PostgreSQL;
using Braroro.Elvovia.TC.Omnia.ValviRen.Config;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.ValviRen
{
    public class DaltavanNetworkExporter : HostedServiceBase
    {
        private readonly IDaltavanNetworkExporterConfig config;
        private readonly IPostgreSqlLink databaseLink;
        private readonly IFileHelper fileHelper;

        public DaltavanNetworkExporter(IDaltavanNetworkExporterConfig config, IPostgreSqlLink databaseLink, IFileHelper fileHelper)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.databaseLink = databaseLink ?? throw new ArgumentNullException(nameof(databaseLink));
            this.fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));

            // Every export query runs against this one database, fixed for the life of the
            // service.
            this.databaseLink.Database = Constants.Neo;
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.ActivateTask)
            {
                return Task.CompletedTask;
            }

            Logger.Info("Start Network Export...");
            // The folder must exist before any file is moved or written into it.
            fileHelper.CreateDirectory(config.ExportFolder);
            ExportAreas();
            ExportNodes();
            ExportLinks();
            ExportTurns();
            Logger.Info("End Network Export");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any quote inside, so my"tab becomes
        /// "my""tab" and is read as one identifier. A null name yields an empty quoted identifier.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + name?.Replace("\"", "\"\"") + "\"";
        }

        private void ExportAreas()
        {
            Logger.Info("Start Area Export...");
            // Areas are not queried: a file named AREA.geojson, given as a relative path, is moved
            // into the export folder under the configured area file name.
            fileHelper.MoveFile("AREA.geojson", fileHelper.Combine(config.ExportFolder, config.ExportAreaFile));
            Logger.Info("End Area Export");
        }

        private void ExportNodes()
        {
            Logger.Info("Start Node Export...");
            // PostgreSQL builds the whole FeatureCollection as one JSON value. For an empty table
            // array_agg yields NULL, so the document has features set to null rather than to an
            // empty array.
            string commandText = $@"SELECT row_to_json(fc) AS jsonExport
                             FROM(SELECT 'FeatureCollection' As type, array_to_json(array_agg(f)) As features
                             FROM(SELECT 'Feature' As type
                                , ST_AsGeoJSON(lg.geom)::json As geometry
                                , row_to_json((SELECT l FROM(SELECT id, xcoordinate, ycoordinate, description) As l
                                  )) As properties
                               FROM {QuoteIdentifier(config.TableNodeName)} As lg) As f )  As fc;";

            try
            {
                var jsonExport = databaseLink.ExecuteScalarObj(commandText);
                // If the scalar is not a string, the as cast passes null to WriteToFile.
                fileHelper.WriteToFile(fileHelper.Combine(config.ExportFolder, config.ExportNodeFile), jsonExport as string);
            }
            catch (Exception ex)
            {
                // Any failure, including one from writing the file, is reported as a missing
                // table, with the original exception kept as the inner exception.
                throw new ValidationException("Table " + config.TableNodeName + " cannot be found", ex);
            }
            Logger.Info("End Node Export");
        }

        private void ExportLinks()
        {
            Logger.Info("Start Link Export...");
            // Same document shape as the node export, with link attributes as properties.
            string commandText = $@"SELECT row_to_json(fc) AS jsonExport
                                            FROM(SELECT 'FeatureCollection' As type, array_to_json(array_agg(f)) As features
                                            FROM(SELECT 'Feature' As type
                                            , ST_AsGeoJSON(lg.geom)::json As geometry
                                            , row_to_json((SELECT l FROM(SELECT id, fromnodeno, tonodeno, transportsystemset,
                                                                            link_classification_id, link_classification_name, link_hierarchy_id,
                                                                            link_hierarchy_name, name, length, speedlimit, numberoflanes,
                                                                            numberofoutboundlanes, temporaryattributes) As l
                                                )) As properties
                                            FROM {QuoteIdentifier(config.TableLinkName)} As lg) As f )  As fc;";

            try
            {
                var jsonExport = databaseLink.ExecuteScalarObj(commandText);
                fileHelper.WriteToFile(fileHelper.Combine(config.ExportFolder, config.ExportLinkFile), jsonExport as string);
            }
            catch (Exception ex)
            {
                throw new ValidationException("Table " + config.TableLinkName + " cannot be found", ex);
            }
            Logger.Info("End Link Export");
        }

        private void ExportTurns()
        {
            Logger.Info("Start Turn Export...");
            // Same shape again with turn attributes; as in the other two, the table needs a geom
            // column for ST_AsGeoJSON.
            string commandText = $@"SELECT row_to_json(fc) AS jsonExport
                                            FROM(SELECT 'FeatureCollection' As type, array_to_json(array_agg(f)) As features
                                            FROM(SELECT 'Feature' As type
                                            , ST_AsGeoJSON(lg.geom)::json As geometry
                                            , row_to_json((SELECT l FROM(SELECT id, fromlinkno, vianodeno, tolinkno,
                                                transportsystemset, validitytime) As l
                                              )) As properties
                                            FROM {QuoteIdentifier(config.TableTurnName)} As lg) As f )  As fc;";

            try
            {
                var jsonExport = databaseLink.ExecuteScalarObj(commandText);
                fileHelper.WriteToFile(fileHelper.Combine(config.ExportFolder, config.ExportTurnFile), jsonExport as string);
            }
            catch (Exception ex)
            {
                throw new ValidationException("Table " + config.TableTurnName + " cannot be found", ex);
            }
            Logger.Info("End Turn Export");
        }
    }
}
