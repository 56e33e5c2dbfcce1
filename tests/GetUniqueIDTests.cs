using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace UniqueID.Tests
{
    // Each case writes its machine's class files into a fresh folder and makes it the current
    // directory, which belongs to the whole process: the cases stay in this one class.
    public class GetUniqueIDTests : IDisposable
    {
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        private readonly string machine = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(machine, true);
        }

        // The example's sample machine, with one line of a class file replaced by change
        // ("Name=Value"); an empty change leaves that class with no instance.
        private void UseMachine(string osChange, string productChange)
        {
            Write("Win32_OperatingSystem", osChange);
            Write("Win32_ComputerSystemProduct", productChange);
            Directory.SetCurrentDirectory(machine);
        }

        private void Write(string className, string change)
        {
            string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, className + ".txt"));
            if (change != null)
            {
                string name = change.Split('=')[0] + "=";
                lines = change == "" ? new string[0] : lines.Select(line => line.StartsWith(name) ? change : line).ToArray();
            }
            File.WriteAllLines(Path.Combine(machine, className + ".txt"), lines);
        }

        [Theory]
        [InlineData(1, "myseed", null, "EQBRCRRACGMG")]                // OS name by Caption
        [InlineData(1, "myseed", "OSLanguage=1031", "CDBEFPLBEQEP")]   // OS name by the version fields
        [InlineData(2, "myseed", null, "LNJLRRGKHPEN")]                // serial
        [InlineData(4, "myseed", null, "AHGBKJMLFNFK")]                // UUID
        [InlineData(7, "myseed", null, "HJMFCLLGQEQG")]                // all three, in their order
        [InlineData(0, null, null, "NDDKEPLAJRGB")]                    // the built-in seed
        [InlineData(0, "", null, "QDMANEECKJRN")]                      // an empty seed adds nothing
        [InlineData(2, "myseed", "Version=5.1.2600", "FCNNBGBBKNHP")]  // SHA1 for Version 5.1
        public void GetUniqueIDMakesTheID(int flags, string seed, string osChange, string expected)
        {
            UseMachine(osChange, null);

            Assert.Equal(expected, new GetUniqueID().getUniqueID(flags, seed));
        }

        [Theory]
        [InlineData(1, "Version=5.1.2600", null, "E0107")]
        [InlineData(1, "ProductType=2", null, "E0107")]
        [InlineData(1, "ProductType=3", null, "E0107")]
        [InlineData(1, "Caption=", null, "E0109")]
        [InlineData(2, "", null, "E0110")]
        [InlineData(2, "SerialNumber=", null, "E0111")]
        [InlineData(4, null, "", "E0112")]
        [InlineData(4, null, "UUID=", "E0113")]
        [InlineData(4, null, "UUID=00000000-0000-0000-0000-000000000000", "E0114")]
        [InlineData(4, null, "UUID=FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF", "E0115")]
        public void GetUniqueIDRefuses(int flags, string osChange, string productChange, string expected)
        {
            UseMachine(osChange, productChange);

            Exception refusal = Assert.Throws<Exception>(() => new GetUniqueID().getUniqueID(flags, "myseed"));
            Assert.Equal(expected, refusal.Message);
        }

        // Without the version, the hash algorithm is unknown: no ID is made with a guessed one.
        [Fact]
        public void GetUniqueIDRefusesWhenTheVersionQueryFails()
        {
            UseMachine(null, null);
            File.Delete("Win32_OperatingSystem.txt");

            Assert.Throws<System.Management.ManagementException>(() => new GetUniqueID().getUniqueID(4, "myseed"));
        }

        [Fact]
        public void TestGetOSNameGivesTheUICultureLCID()
        {
            CultureInfo previous = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
                Assert.Equal("1041", new GetUniqueID().testGetOSName());
            }
            finally
            {
                CultureInfo.CurrentUICulture = previous;
            }
        }
    }
}
