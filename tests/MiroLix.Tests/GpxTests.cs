/*
 * Writes a GPX file with metadata, a named track and one track point carrying the track-point
 * extension. It then reads the file back with a plain XmlDocument to check namespaces, number
 * formatting and that no empty default-namespace declaration was written. The thread culture is
 * switched to German for the run and restored in finally, where the temporary file is also
 * deleted.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using MiroLix.IO.GPX;
using GpxFile = MiroLix.IO.GPX.File;
using Xunit;

namespace MiroLix.Tests
{
    public class GpxTests
    {
        [Fact]
        public void TrackWrittenAndReadBackKeepsGpxAndGpxtpxNamespaces()
        {
            var path = Path.Combine(Path.GetTempPath(), "gpx-test-" + Path.GetRandomFileName() + ".gpx");
            var culture = Thread.CurrentThread.CurrentCulture;
            // A comma-decimal culture must not leak into the numbers GPX readers parse.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var gpx = new GpxFile(path, Encoding.UTF8);
                // A kcal value of 12.345 must be written as 12.35, so the two-decimal rounding
                // uses a dot even under de-DE.
                gpx.DocumentElement.AppendChild(gpx.MetadataNode("2020-01-02T03:04:05Z", 1.5f, 12.345f));
                gpx.DocumentElement.AppendChild(gpx.TrackNode("walk"));
                // A latitude of 35.5 is written with nine decimals, as 35.500000000.
                var trkpt = gpx.TrkptNode(35.5, 139.25, 12.3, "2020-01-02T03:04:05Z");
                trkpt.AppendChild(gpx.TrkptExtensionNode());
                // The point goes into the first trkseg found, which TrackNode must have created.
                gpx.GetFirstElementByTagName("trkseg").AppendChild(trkpt);
                gpx.Save(path);

                var read = new XmlDocument();
                read.Load(path);
                var ns = new XmlNamespaceManager(read.NameTable);
                ns.AddNamespace("g", "http://www.topografix.com/GPX/1/1");
                ns.AddNamespace("x", "http://www.garmin.com/xmlschemas/TrackPointExtension/v1");
                Assert.Equal("12.35", read.SelectSingleNode("/g:gpx/g:metadata/g:kcal", ns).InnerText);
                Assert.Equal("walk", read.SelectSingleNode("/g:gpx/g:trk/g:name", ns).InnerText);
                var pt = read.SelectSingleNode("/g:gpx/g:trk/g:trkseg/g:trkpt", ns);
                Assert.Equal("35.500000000", pt.Attributes["lat"].Value);
                var lap = pt.SelectSingleNode("g:extensions/x:TrackPointExtension/x:lap", ns);
                Assert.Equal("gpxtpx:lap", lap.Name);
                Assert.DoesNotContain("xmlns=\"\"", System.IO.File.ReadAllText(path));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                System.IO.File.Delete(path);
            }
        }
    }
}
