/*
 * Exercises SeasonStore and Season through xUnit tests, with parallel test runs disabled for the
 * whole assembly. The store tests open, load and save a season, then open a new store on the same
 * folder to check what reached disk. They cover a first Load that writes the save file, a damaged
 * save that falls back to the .bak copy and leaves it as it was, a second open store that gets a
 * message and writes nothing, and OpenGarage, which copies a valid older save once. The billable
 * tests check when pickup and production jobs can be invoiced.
 */
using System;
using System.IO;
using EventRental;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StoreTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so every test gets its own empty folder
    /// under the temp path.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "er-store-" + Guid.NewGuid().ToString("N"));
    string Save => Path.Combine(dir, "seizoen.xml");
    /// <summary>
    /// The recursive delete also clears the .bak file and the Garage subfolder.
    /// </summary>
    public void Dispose() { if (Directory.Exists(dir)) Directory.Delete(dir, true); }

    [Fact]
    public void NewSeasonIsSavedAtOnceAndLoadsAfterASave()
    {
        using (var store = new SeasonStore(dir))
        {
            var season = store.Load();
            // The file exists straight after Load, before any Save.
            Assert.True(File.Exists(Save));
            season.Cash = 777; store.Save(season);
            Assert.Equal("", store.Message);
        }
        // A new store reads 777 back, so the value came from disk.
        using (var again = new SeasonStore(dir)) Assert.Equal(777, again.Load().Cash);
    }

    [Fact]
    public void DamagedSaveFallsBackToTheBackupAndKeepsIt()
    {
        using (var store = new SeasonStore(dir))
        {
            var season = store.Load(); season.Cash = 100; store.Save(season); // .bak now holds the first save
            season.Cash = 200; store.Save(season);                             // .bak holds cash 100
        }
        string backup = File.ReadAllText(Save + ".bak");
        // The XML is cut off in the middle of a tag, so the save cannot be parsed.
        File.WriteAllText(Save, "<Season><Version>1</Vers");
        using (var store = new SeasonStore(dir))
        {
            var season = store.Load();
            // Cash is 100, so the value came from .bak.
            Assert.Equal(100, season.Cash);
            season.Cash = 300; store.Save(season);
        }
        // Saving after the fallback left .bak unchanged.
        Assert.Equal(backup, File.ReadAllText(Save + ".bak"));
        using (var store = new SeasonStore(dir)) Assert.Equal(300, store.Load().Cash);
    }

    [Fact]
    public void ASecondCopyGetsTheMessageAndWritesNothing()
    {
        using var first = new SeasonStore(dir);
        var season = first.Load();
        string saved = File.ReadAllText(Save);
        // The first store stays open until the method ends, because of "using var".
        using var second = new SeasonStore(dir);
        Assert.StartsWith("Opslaan niet beschikbaar", second.Message);
        season.Cash = 5; second.Save(season);
        Assert.Equal(saved, File.ReadAllText(Save));
    }

    [Fact]
    public void OpenGarageMovesAValidOldSaveOnce()
    {
        using (var old = new SeasonStore(dir)) { var s = old.Load(); s.Cash = 4321; old.Save(s); }
        using (var garage = SeasonStore.OpenGarage(dir)) Assert.Equal(4321, garage.Load().Cash);
        // The old save now holds 1, but the garage save from the first OpenGarage still holds
        // 4321.
        using (var old = new SeasonStore(dir)) { var s = old.Load(); s.Cash = 1; old.Save(s); }
        using (var garage = SeasonStore.OpenGarage(dir)) Assert.Equal(4321, garage.Load().Cash);
    }

    [Fact]
    public void OpenGarageWritesNothingWithoutAValidOldSave()
    {
        Directory.CreateDirectory(dir);
        File.WriteAllText(Save, "kapot");
        using (SeasonStore.OpenGarage(dir)) { }
        // The old save is not valid XML, so no garage copy is made.
        Assert.False(File.Exists(Path.Combine(dir, "Garage", "seizoen.xml")));
    }
}

public class BillableTests
{
    [Fact]
    public void APickupThatIsAwayIsBillable()
    {
        var s = Season.New(3);
        var pickup = s.Jobs.Find(j => j.IsPickup);
        pickup.Stage = Stage.Away;
        Assert.True(pickup.Billable);
    }

    [Fact]
    public void AProductionIsBillableOnlyOnceItIsUnloaded()
    {
        var s = Season.New(3); s.EnterGarageCareer();
        var job = s.Jobs.Find(j => !j.IsPickup);
        job.Stage = Stage.Away; job.Production = ProductionStep.Unloading; job.ReferenceFee = job.Fee;
        Assert.False(job.Billable);
        while (job.Production == ProductionStep.Unloading) Assert.True(s.ProductionAction(job));
        Assert.Equal(ProductionStep.Complete, job.Production);
        Assert.True(job.Billable);
        Assert.True(s.MakeInvoice(job));
    }
}
