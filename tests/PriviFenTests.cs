using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the built PriviFen against the records application's stand-in, which listens on port
    /// 4444, so these tests run one after another.
    /// </summary>
    public class PriviFenTests
    {
        static readonly string shipped = Path.Combine(Built.Root, "stubs", "secutest.json");

        /// <summary>
        /// A copy of the example instrument, so that the shipped file stays as it is.
        /// </summary>
        static string Instrument(string deviceType = "Secutest")
        {
            string instrument = Path.GetTempFileName();
            // Every exact "Secutest" string in the file is swapped. For example, "Other" gives an
            // instrument of the other device type, while the default leaves the text unchanged.
            File.WriteAllText(instrument, File.ReadAllText(shipped).Replace("\"Secutest\"", "\"" + deviceType + "\""));
            return instrument;
        }

        static Process Start(string dll, string arguments, string instrument)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + arguments) { RedirectStandardOutput = true };
            // Removing the variable first keeps a value inherited from the test runner out of the
            // child process. A null instrument therefore means that no device is connected.
            info.Environment.Remove("IZYIONIQ_DEVICE");
            if (instrument != null)
            {
                info.Environment["IZYIONIQ_DEVICE"] = instrument;
            }
            return Process.Start(info);
        }

        /// <summary>
        /// Starts the stand-in with the given arguments, then PriviFen, and returns what the
        /// stand-in printed after it began to listen.
        /// </summary>
        static string[] Run(string records, string instrument)
        {
            using Process standIn = Start(Built.File("stubs/EProtokolle", "net10.0", "EProtokolle.dll"), records, null);
            Assert.Equal("listening on port 4444", standIn.StandardOutput.ReadLine());
            using Process priviFen = Start(Built.File("PriviFen", "net10.0", "PriviFen.dll"), "", instrument);
            Assert.True(priviFen.WaitForExit(30000));
            if (!standIn.WaitForExit(3000))
            {
                standIn.Kill(true);
            }
            // The listening line was already consumed, so element 0 is the "instrument:" line.
            // Splitting with RemoveEmptyEntries drops the empty piece after the final newline.
            return standIn.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        static string Fields(JsonElement element, params string[] names)
        {
            // A missing property makes GetProperty throw, which fails the test. Values are joined
            // with "|", so an empty value shows up as "||".
            return string.Join("|", names.Select(name => element.GetProperty(name).ToString()));
        }

        static JsonElement[] Items(JsonElement element, string name)
        {
            return element.GetProperty(name).EnumerateArray().ToArray();
        }

        [Fact]
        public void ExportsTheZvehTestsOfTheInstrument()
        {
            string[] output = Run("RECEIVE", Instrument());

            Assert.Equal("instrument: SECUTEST", output[0]);
            Assert.Equal(int.Parse(output[1].Substring("length: ".Length)), output[2].Length);
            JsonElement[] customers = Items(JsonDocument.Parse(output[2]).RootElement, "customers");
            Assert.Equal(new[] { "K-1", "K-2" }, customers.Select(customer => Fields(customer, "identification")));
            Assert.Empty(Items(customers[1], "devices"));
            JsonElement[] devices = Items(customers[0], "devices");
            Assert.Equal(new[] { "D-1", "D-1" }, devices.Select(device => Fields(device, "identification")));
            Assert.Equal("Bohrmaschine|BM-1234|II|Werkzeugbau Ost|BM 650|Werkstatt|Messtechnik Süd|SECUTEST|" + new DateTime(2026, 1, 15).ToShortDateString(),
                Fields(devices[0], "name", "serialno", "protectionClass", "manufacturer", "typ", "department", "testingDeviceManufacturer", "testingDeviceType", "testingCalibrationDate"));
            // Single requires each device to carry exactly one test, under the key "measurments"
            // as spelled here.
            JsonElement[] tests = devices.Select(device => Items(device, "measurments").Single()).ToArray();
            Assert.Equal(new[] { "VDE 0702 ZVEH-A|A. Prüfer", "VDE 0702 ZVEH-B|A. Prüfer" }, tests.Select(test => Fields(test, "name", "tester")));
            Assert.Equal(new[]
            {
                "Gehäuse unbeschädigt|Passed||0|",
                "Anschlussleitung unbeschädigt|Failed||0|",
                "Schutzleiterwiderstand umgepolt|Passed|120|-3|120 mΩ",
                "Isolationswiderstand|Passed|>300|0|",
                "Funktionsprüfung|Failed||0|"
            }, Items(tests[0], "measurementSteps").Select(step => Fields(step, "name", "result", "measurementData", "precision", "representation")));
        }

        [Fact]
        public void TellsAnInstrumentOfAnotherTypeAsNotDefined()
        {
            // An instrument whose type is not Secutest is reported as "notDefined".
            Assert.Equal("instrument: notDefined", Run("RECEIVE", Instrument("Other"))[0]);
        }

        [Fact]
        public void ImportsCustomersAndDevicesIntoTheInstrument()
        {
            string instrument = Instrument();
            // The shipped customers three times, more than one receive of 1024 bytes takes.
            JsonElement[] sent = Items(JsonDocument.Parse(File.ReadAllText(Path.Combine(Built.Root, "stubs", "EProtokolle", "customers.json"))).RootElement, "customers");
            sent = sent.Concat(sent).Concat(sent).ToArray();
            string customersFile = Path.GetTempFileName();
            // Serializing the JsonElements keeps their original property names, so the file has
            // the same shape as customers.json.
            File.WriteAllText(customersFile, JsonSerializer.Serialize(new { customers = sent }));

            Run("SEND \"" + customersFile + "\"", instrument);

            // The instrument file keeps PascalCase names, and its devices sit under "Items".
            JsonElement[] written = Items(JsonDocument.Parse(File.ReadAllText(instrument)).RootElement.GetProperty("Database"), "Customers");
            // Both sequences must match in count and in order, customer by customer and device by
            // device.
            Assert.Equal(
                sent.Select(customer => Fields(customer, "identification", "name", "city", "zip", "street") + ": "
                    + string.Join(", ", Items(customer, "devices").Select(device => Fields(device, "identification", "name", "typ", "serialno", "manufacturer", "protectionClass", "department")))),
                written.Select(customer => Fields(customer, "Identification", "Name", "City", "Zip", "Street") + ": "
                    + string.Join(", ", Items(customer, "Items").Select(device => Fields(device, "Identification", "Name", "Duttype", "Serialno", "Manufacturer", "ProtectionClass", "Department")))));
            string[] guids = written.SelectMany(customer => Items(customer, "Items").Append(customer)).Select(item => Fields(item, "Guid")).ToArray();
            string shippedText = File.ReadAllText(shipped);
            // Every written customer and device must get its own new GUID. A copy that shares one,
            // an unparsable value or a GUID already in the shipped file would lower the count
            // below 12.
            Assert.Equal(12, guids.Distinct().Count(guid => Guid.TryParse(guid, out _) && !shippedText.Contains(guid)));
        }

        [Fact]
        public void EndsWithoutConnectingWhenNoInstrumentIsFound()
        {
            Assert.Empty(Run("RECEIVE", null));
        }
    }
}
