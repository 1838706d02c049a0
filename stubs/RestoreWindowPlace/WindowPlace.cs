// Stand-in for the RestoreWindowPlace package, which NuGet does not serve here. It keeps each WPF
// window's bounds under a key and saves them to a plain text file, one line per key:
// key, left, top, width and height, separated by tabs.
using System.Globalization;
using System.Windows;

namespace RestoreWindowPlace;

public class WindowPlace
{
    private readonly string filePath;
    private readonly Dictionary<string, double[]> places = new();

    public WindowPlace(string filePath)
    {
        this.filePath = filePath;
        if (!File.Exists(filePath)) return;
        foreach (var line in File.ReadAllLines(filePath))
        {
            var fields = line.Split('\t');
            places[fields[0]] = fields.Skip(1).Select(field => double.Parse(field, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    public void Store(Window window, string key)
    {
        places[key] = [window.Left, window.Top, window.Width, window.Height];
    }

    /// <summary>
    /// Leaves the window as it is when nothing is kept under the key.
    /// </summary>
    public void Restore(Window window, string key)
    {
        if (!places.TryGetValue(key, out var bounds)) return;
        (window.Left, window.Top, window.Width, window.Height) = (bounds[0], bounds[1], bounds[2], bounds[3]);
    }

    public void Save()
    {
        File.WriteAllLines(filePath, places.Select(place =>
            place.Key + "\t" + string.Join("\t", place.Value.Select(value => value.ToString("R", CultureInfo.InvariantCulture)))));
    }
}
