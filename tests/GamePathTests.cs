using System.IO;
using Xunit;

public class GamePathTests : GameTest
{
    [Fact]
    public void SettingsFileLandsInTheSettingsFolderAndReadsBack()
    {
        AudioVolumeSetter.AudioOptions options = new AudioVolumeSetter.AudioOptions();
        options.music = 25f;

        XmlParser.SaveData(options, GamePath.GetGenericPath(GenericPaths.Settings, "AudioOptions"));

        string file = Path.Combine(home, "Documents", "Landinar", "AudioOptions.xml");
        Assert.True(File.Exists(file));
        Assert.True(GamePath.FileExsits(GamePath.GetGenericPath(GenericPaths.Settings), "*.xml", "AudioOptions"));
        Assert.Equal(25f, XmlParser.LoadData<AudioVolumeSetter.AudioOptions>(file).music);
    }
}
