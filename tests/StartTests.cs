using System.IO;
using EventRental;
using UnityEngine;
using Xunit;

public class StartTests : Game
{
    [Fact]
    public void DeskStartsBooksASelectedRequestAndLoadsItAgain()
    {
        Start("desk");
        Assert.True(Shows("01 / 14") && Shows("€ 1.450") && Shows("Vaste lasten"));
        Assert.Null(Find<GarageShift>());
        Click("Boeking aannemen");
        Assert.True(Shows("GEBOEKT"));
        Restart("desk");
        Assert.Contains("<Stage>Booked</Stage>", File.ReadAllText(Path.Combine(Data, "seizoen.xml")));
        Assert.True(Shows("GEBOEKT") && Shows("Flightcases inpakken"));
    }

    [Fact]
    public void GarageEntersFromTheTitleOpensTheCoasterAndResumes()
    {
        Start("garage");
        Assert.Null(Find<DepotGame>());
        Assert.True(Shows("De garage is klaar.") && Shows("Spelen"));
        Host.Key(KeyCode.Return);
        Assert.True(Shows("DAG 01") && Shows("Maak je eerste offerte"));
        Host.Key(KeyCode.A, .9f);
        Assert.Equal(WorkSpot.PlanningTable, Find<GarageShift>().Near);
        Host.Key(KeyCode.E);
        Assert.True(Shows("Mijn bierviltje"));
        Host.Wait(10);
        string clock = Find<GarageShift>().State.WorkMinutes.ToString("0");
        Restart("garage");
        Assert.Equal(clock, Find<GarageShift>().State.WorkMinutes.ToString("0"));
    }
}
