using System.IO;
using System.Linq;
using RALBEVAN.RENNEDOR.Library_Objects;

// The tests share the installed library, the servers and the FTDI stand-in's adapter list, so
// they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Puts the shipped speaker library (PRO.SoundTools/Libraries) exactly where Library.RootPath() points.
/// On Linux the code's backslashes are part of the names: a file the code opens by name, such as
/// RootPath()\Gain\Flat.pml, is one file beside RootPath(), while a folder the code lists, such as
/// RootPath()\PowerModule, is a directory; so a file in a sub-folder is put there in both forms.
/// Call Install() before anything reads the library: the DSP address lookup loads the installed
/// header once per process.
/// </summary>
public static class InstalledLibrary
{
    public static readonly string Shipped = Path.Combine(RepoRoot(), "PRO.SoundTools", "Libraries");
    static readonly object gate = new object();
    static bool installed;

    /// <summary>Installs the shipped library once per process.</summary>
    public static void Install()
    {
        lock (gate) if (!installed) Reinstall();
    }

    /// <summary>Installs it again, over whatever a test changed.</summary>
    public static void Reinstall()
    {
        lock (gate)
        {
            foreach (string file in Directory.GetFiles(Shipped, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(Shipped, file);
                string named = Library.RootPath() + "\\" + relative.Replace('/', '\\');
                Directory.CreateDirectory(Path.GetDirectoryName(named));
                Put(file, named);
                string folder = Path.GetDirectoryName(relative);
                if (folder != "")
                {
                    string listed = Library.RootPath() + "\\" + folder;
                    Directory.CreateDirectory(listed);
                    Put(file, Path.Combine(listed, Path.GetFileName(file)));
                }
            }
            installed = true;
        }
    }

    // Writes only what differs, so files that tests only read (and may hold open) are left alone.
    static void Put(string source, string target)
    {
        byte[] data = File.ReadAllBytes(source);
        if (!File.Exists(target) || !data.SequenceEqual(File.ReadAllBytes(target))) File.WriteAllBytes(target, data);
    }

    public static string RepoRoot()
    {
        var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "SoundTools.sln"))) dir = dir.Parent;
        return dir.FullName;
    }
}
