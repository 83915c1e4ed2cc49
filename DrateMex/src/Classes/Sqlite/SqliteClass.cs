/*
 * Stores file records, app settings and recent WLAN connections in a local SQLite file through
 * Entity Framework Core. The Sqlite class opens a new DatabaseContext for every operation and
 * disposes it at the end, so no tracked entities survive between calls. Each context creates the
 * schema on construction, and the Sqlite constructor runs Migrate once. Most reads and writes
 * catch exceptions and return false, an empty list or null, but the settings update and both WLAN
 * methods let them propagate.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using DrateMex.Interfaces;
using DrateMex.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Xamarin.Forms;

namespace DrateMex.Classes.Sqlite {
  public sealed class DatabaseContext : DbContext
  {
    readonly string _databasePath;

    public DbSet<AppSettings> AppSettings { get; set; }
    public DbSet<WLANConnection> WLANConnections { get; set; }
    public DbSet<FileDetails> PvrFileDetailsDbSet { get; set; }
    
    public DatabaseContext(string databasePath)
    {
      _databasePath = databasePath;
      // Running this in the constructor means every new context, including the short-lived ones
      // below, checks the schema before its first query.
      Database.EnsureCreated();
    }
    
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
      optionsBuilder.UseSqlite($"Filename={_databasePath}");
      // The store has no migrations: EnsureCreated builds the tables, and Migrate only records its history.
      optionsBuilder.ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));
    }
  }
  public class Sqlite
  {
    public DatabaseContext Data { get; set; }

    /// <summary>
    /// The path is resolved through the platform service when the object is created, before the
    /// constructor body opens its first context.
    /// </summary>
    private string DatabasePath { get; } = DependencyService.Get<ISqlite>().GetFolderPath();

    public Sqlite()
    {
        // Execute any pending migrations
        using (var context = new DatabaseContext(DatabasePath))
        {
            context.Database.Migrate();
        }
    }

    public bool AddFileData(FileDetails fileDetails)
    {
      try
      {
        using (var context = new DatabaseContext(DatabasePath))
        {
          context.PvrFileDetailsDbSet.Add(fileDetails);
          context.SaveChanges();
          return true;
        }
      }
      catch (Exception ex)
      {
        ex.WriteExceptionToConsole(false, nameof(AddFileData));
        return false;
      }
    }
    public bool RemoveFileData(FileDetails fileDetails)
    {
      try
      {
        using (var context = new DatabaseContext(DatabasePath))
        {
          context.PvrFileDetailsDbSet.Remove(fileDetails);
          context.SaveChanges();
          return true;
        }
      }
      catch (Exception ex)
      {
        ex.WriteExceptionToConsole(false, nameof(RemoveFileData));
        return false;
      }
    }
    public List<FileDetails> GetAllStoredFiles()
    {
      try
      {
        using (var context = new DatabaseContext(DatabasePath))
        {
          // All rows are loaded first and then sorted in memory, highest ID first.
          return context.PvrFileDetailsDbSet.ToList().OrderByDescending(x => x.ID).ToList();
        }
      }
      catch (Exception ex)
      {
        ex.WriteExceptionToConsole(false, nameof(GetAllStoredFiles));
        return new List<FileDetails>();
      }
    }

    public AppSettings GetAppSettings()
    {
      try
      {
        using (var context = new DatabaseContext(DatabasePath))
        {
          // Returns null both when no settings row exists yet and when the read fails.
          return context.AppSettings.FirstOrDefault();
        }
      }
      catch (Exception ex)
      {
        ex.WriteExceptionToConsole(false, nameof(GetAppSettings));
      }
      return null;
    }

    public async Task SetAppSettings(AppSettings settings)
    {
      using (var context = new DatabaseContext(DatabasePath))
      {
        // Update attaches the object to this fresh context and marks it for saving; any exception
        // from the save reaches the caller.
        context.AppSettings.Update(settings);
        await context.SaveChangesAsync();
      }
    }

    public List<WLANConnection> GetLastWlanConnections()
    {
      List<WLANConnection> ret;
      using (var context = new DatabaseContext(DatabasePath))
      {
        // Rows whose SSID is an empty string are left out.
        ret = context.WLANConnections.Where(x => x.SSID != "").ToList();
      }
      return ret;
    }

    public void AddWlanConnection(WLANConnection connection)
    {
      using (var context = new DatabaseContext(DatabasePath))
      {
        // Entries with an empty SSID are excluded here, so they neither match nor count toward the
        // limit below.
        var connections = context.WLANConnections.Where(x => x.SSID != "").ToList();
        foreach (var existingConnection in connections)
        {
          // A matching SSID replaces the old row with the new object and ends the method without
          // touching the size limit.
          if (existingConnection.SSID == connection.SSID)
          {
            context.Remove(existingConnection);
            context.Add(connection);
            context.SaveChanges();
            return;
          }
        }
        // Eviction starts only above five entries: with five stored the new one is added, giving
        // six; with six, one row is removed and one added, so the count stays at six.
        if (connections.Count > 5)
        {
          // The row removed is whatever the unfiltered, unordered set returns first.
          var firstEntry = context.WLANConnections.FirstOrDefault();
          context.Remove(firstEntry);
          context.Add(connection);
          context.SaveChanges();
        }
        else
        {
          context.WLANConnections.Add(connection);
          context.SaveChanges();
        }
      }
    }
  }
}
