// Saved weapons: BinaryFormatter data in PlayerPrefs, with its version and type checks.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks that Constants saves a WeaponsClass into PlayerPrefs and loads it back. Loading another
/// version, bytes that fail to deserialize, text that is not Base64, or an object of another type
/// gives a fresh default WeaponsClass instead. Serialize rebuilds the stored form, BinaryFormatter
/// output in Base64, so a test can compare it with the saved string.
/// </summary>
public class ConstantsTests : GameTest
{
    static string Serialize(object o)
    {
        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, o);
        return Convert.ToBase64String(stream.ToArray());
    }

    [Fact]
    public void SavedWeaponsRoundTrip()
    {
        var w = new Constants.WeaponsClass();
        w.wConf[3].avail = true;
        Constants.SaveWeaponsClass(w);
        Assert.True(Constants.LoadWeaponsClass(new Constants.WeaponsClass()).wConf[3].avail);
    }

    [Fact]
    public void OtherVersionOrCorruptDataLoadsAndSavesTheDefaults()
    {
        var old = new Constants.WeaponsClass();
        // The version field is private, so reflection sets it to 2, which differs from the 3 that
        // the defaults loaded below report through ver().
        typeof(Constants.WeaponsClass).GetField("version", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(old, 2);
        old.wConf[3].avail = true;
        Constants.SaveWeaponsClass(old);
        Assert.False(Constants.LoadWeaponsClass(new Constants.WeaponsClass()).wConf[3].avail);
        Assert.Equal(3, Constants.LoadWeaponsClass(new Constants.WeaponsClass()).ver());

        // Twelve arbitrary bytes are valid Base64 but not a BinaryFormatter stream.
        string corrupt = Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 });
        var loaded = Constants.LoadWeaponsClassFromString(corrupt, new Constants.WeaponsClass());
        Assert.True(loaded.wConf[7].avail);
        // A failed load also writes the defaults back under weaponsClass, so the saved string
        // equals a freshly serialized default.
        Assert.Equal(Serialize(new Constants.WeaponsClass()), PlayerPrefs.GetString("weaponsClass"));
        Assert.True(Constants.LoadWeaponsClassFromString("not Base64 at all!", new Constants.WeaponsClass()).wConf[7].avail);
    }

    [Fact]
    public void ForeignTypeIsRefused()
    {
        // An ArrayList serializes without error but is not a WeaponsClass, so the load must log an
        // error and return defaults rather than the object.
        string foreign = Serialize(new System.Collections.ArrayList { 1 });
        var loaded = Constants.LoadWeaponsClassFromString(foreign, new Constants.WeaponsClass());
        Assert.Equal(3, loaded.ver());
        Assert.Contains("Class load ERROR", Log);
    }
}
