/*
 * Sets up an Entity Framework Core context on SQLite and maps persisted measurement records to the
 * DALTAVANMeasurements table, keyed by Id. The connection string is named DefaultConnection and is
 * read from appsettings.json in the application's base directory.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Data
{
    public class DalneRaDbContext : DbContext
    {
        /// <summary>
        /// A new configuration is built each time a context is configured. The JSON file is not
        /// marked optional, so Build throws if appsettings.json is absent from the base directory.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite(new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build().GetConnectionString("DefaultConnection"));

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Tabelle anlegen
            modelBuilder.Entity<DaltavanMeasurementPersistance>().ToTable("DALTAVANMeasurements");

            //DaltavanMeasurement
            modelBuilder.Entity<DaltavanMeasurementPersistance>(entity =>
            {
                entity.HasKey(e => e.Id);
                entity.Property(e => e.LinkId);
                entity.Property(e => e.RealTimeComputationTime);
                entity.Property(e => e.RealTimeEstimatedSpeed);
            });

            base.OnModelCreating(modelBuilder);
        }
    }
}
