/*
 * Tests Localisation's lookup of texts from a semicolon-separated CSV, and LocalizeThis's fitting
 * of a label's text into its box collider. The system language comes from CurrentUICulture, which
 * StartLocalisation sets and Dispose restores. Each test resets the engine world, creates the
 * tagged LocaObject and runs frames so that the components' Start runs before the asserts. Label
 * sizes are checked against the stub renderer's text rule.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class LocalisationTests : IDisposable
{
    /// <summary>
    /// Header row for the CSVs written inline; ids go in the first column, and texts in the
    /// language columns after it.
    /// </summary>
    const string Header = "id;english;german;spanish;italian;french;russian;portuguese;turkish\n";
    readonly CultureInfo uiCulture = CultureInfo.CurrentUICulture;

    public LocalisationTests() { EngineHost.Reset(); }

    public void Dispose() { CultureInfo.CurrentUICulture = uiCulture; }

    static Localisation StartLocalisation(string culture, string csv = null)
    {
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        GameObject go = new GameObject("LocaObject");
        go.tag = "LocaObject";
        Localisation loca = go.AddComponent<Localisation>();
        // Set after AddComponent has already run Awake, so the file is in place once the next
        // frame runs Start.
        loca.csvFile = new TextAsset(csv ?? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Localisation.csv")));
        return loca;
    }

    static LocalizeThis Label(uint id, float width, float height, int fontSize = 100)
    {
        LocalizeThis label = new GameObject("Label").AddComponent<LocalizeThis>();
        label.locadata.id = id;
        label.GetComponent<TextMesh>().fontSize = fontSize;
        label.GetComponent<BoxCollider>().size = new Vector3(width, height, 1);
        // Runs the new label's Start, and a pending Localisation's, so the label comes back with
        // its text in place.
        EngineHost.RunFrame();
        return label;
    }

    [Fact]
    public void GetStringGivesTheSystemLanguageWithTheNumberInPlaceOfTheHash()
    {
        Localisation loca = StartLocalisation("de-DE");
        EngineHost.RunFrame();

        Assert.Equal("Bestleistung: 7", loca.GetString(2, 7));
        // An unknown id gives a marker that carries the last argument.
        Assert.Equal("ID NOT FOUND (was)", loca.GetString(99, -1, "was"));
        Assert.Equal(1, Localisation.LanguageToInt());
    }

    [Fact]
    public void ALanguageWithoutReadTextsFallsBackToEnglish()
    {
        Localisation loca = StartLocalisation("ru-RU");
        EngineHost.RunFrame();

        Assert.Equal("Play", loca.GetString(1));
        Assert.Equal(6, Localisation.LanguageToInt());
    }

    [Fact]
    public void ABlankLineLeavesLaterIdsOnTheirOwnTexts()
    {
        Localisation loca = StartLocalisation("en-US", Header + "1;One\n\n2;Two\n");
        EngineHost.RunFrame();

        Assert.Equal("One", loca.GetString(1));
        Assert.Equal("Two", loca.GetString(2));
    }

    [Fact]
    public void ALabelIsLocalizedAtStartAndAgainByScript()
    {
        StartLocalisation("en-US");
        LocalizeThis label = Label(1, 10, 2);
        TextMesh tm = label.GetComponent<TextMesh>();
        Assert.Equal("Play", tm.text);

        label.ScriptLocalisation(2, 42);

        Assert.Equal("Best score: 42", tm.text);
        Assert.Equal(100, tm.fontSize);
    }

    [Fact]
    public void InsertedTextCarriesItsErrorCodeAndAnEmptyTextIsCaught()
    {
        StartLocalisation("en-US");
        LocalizeThis label = Label(0, 10, 2);
        TextMesh tm = label.GetComponent<TextMesh>();

        label.ScriptInsertText("Fail", true, "E1");
        Assert.Equal(" Fail(E1)", tm.text);

        label.ScriptInsertText("");
        Assert.Equal("HOPPLA", tm.text);
    }

    [Fact]
    public void ALongTextInANarrowTallBoxIsWrappedAtBlanksOntoLinesThatFit()
    {
        StartLocalisation("en-US");
        LocalizeThis label = Label(3, 10, 10);
        MeshRenderer mr = label.GetComponent<MeshRenderer>();

        Assert.Equal("Collect every shell on the beach before the tide comes back",
            label.GetComponent<TextMesh>().text.Replace('\n', ' '));
        Assert.True(mr.bounds.size.x <= 10 && mr.bounds.size.y <= 10, "text fits its box");

        // A word without blanks is hyphenated line by line, once each.
        LocalizeThis narrow = Label(0, 3, 10);
        narrow.ScriptInsertText("Supercalifragilisticexpialidocious", false);
        Assert.Equal("Superc-\nalifra-\ngilist-\nicexpi-\nalidoc-\nious", narrow.GetComponent<TextMesh>().text);
    }

    [Fact]
    public void AOneLineTextTooWideForAFlatBoxGetsASmallerFont()
    {
        StartLocalisation("en-US");
        LocalizeThis label = Label(2, 6, 1);
        TextMesh tm = label.GetComponent<TextMesh>();

        Assert.Equal("Best score: #", tm.text);
        // 13 characters at font 100 are 6.5 wide, over the box's 6; at 90 they are 5.85 wide and
        // 0.9 high, inside 6 by 1.
        Assert.Equal(90, tm.fontSize);

        // A font below 10 still shrinks step by step.
        Assert.Equal(3, Label(2, 0.2f, 0.1f, 8).GetComponent<TextMesh>().fontSize);
    }
}
