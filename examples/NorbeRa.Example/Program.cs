// NorbeRa's example: a presentation program's use of the library, on the parts that run under Mono.
// It makes a schedule of a slideshow of the images named on the command line and a quick message,
// saves it and loads it back, then draws the first slide with an alert over it into a PNG file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using NorbeRa;
using NorbeRa.AutoUpdate;
using NorbeRa.Configuration;
using NorbeRa.Multimedia;
using NorbeRa.Overlays;
using NorbeRa.TextContent;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("Usage: NorbeRa.Example IMAGE [IMAGE...]");
            return 1;
        }

        NorbeRaSystem.Options = ApplicationOptions.LoadFromDisk();

        var schedule = new Schedule();
        schedule.Items.Add(new Slideshow(args.Select(Path.GetFullPath).ToArray()) { UpdateMode = AutoUpdateMode.Manual });
        schedule.Items.Add(new QuickMessage("Welcome to our service"));
        string scheduleFile = Path.Combine(Path.GetTempPath(), "NorbeRa-example.sch");
        schedule.Save(scheduleFile);

        Schedule loaded = Schedule.Load(scheduleFile);
        Console.WriteLine("Schedule {0}: {1}", scheduleFile, string.Join(", ", loaded.Items.Select(item => item.ToString())));

        var alert = new Alert();
        alert.AddMessage("The car park is full: please park on the street");

        string picture = Path.Combine(Path.GetTempPath(), "NorbeRa-example.png");
        using (var bitmap = new Bitmap(800, 600))
        using (var graphics = Graphics.FromImage(bitmap))
        {
            var slideState = new Dictionary<string, object>();
            var alertState = new Dictionary<string, object>();

            // The live display redraws on every tick of the alert while its message scrolls in.
            for (int tick = 0; tick < 40; tick++)
            {
                graphics.ResetClip();
                loaded.Items[0].DrawToImage(graphics, slideState);
                alert.DrawToImage(graphics, alertState);
            }
            bitmap.Save(picture, ImageFormat.Png);
        }

        ((IDisposable)loaded.Items[0]).Dispose();
        ((IDisposable)schedule.Items[0]).Dispose();
        Console.WriteLine(picture);
        return 0;
    }
}
