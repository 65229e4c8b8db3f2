/*
 * Tests the Registry steps under a per-test key in HKEY_CURRENT_USER whose name carries a GUID,
 * comparing step results with what Microsoft.Win32.Registry reads back directly. Steps get the
 * full path including the root name (Key), while checks open the relative path sub below
 * CurrentUser. Make seeds the key with a String value and a DWord value. Ok asserts success and
 * returns the steps for output checks, and Fails asserts exit code 1 with the named error.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>Each test works under its own key in HKEY_CURRENT_USER\Software and deletes it afterwards.</summary>
    public class RegistryTests : IDisposable
    {
        /// <summary>
        /// top is what Dispose removes, and sub is one level below it, so a test may delete or
        /// rename sub and top still remains to be cleaned up.
        /// </summary>
        private readonly string top = @"Software\RegistryTests" + Guid.NewGuid().ToString("N");
        private string sub => top + @"\key";
        private string Key => @"HKEY_CURRENT_USER\" + sub;

        /// <summary>
        /// The false argument avoids an exception when the tree was never made.
        /// </summary>
        public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(top, false);

        /// <summary>
        /// Returns null for a missing key, which several tests assert; path is appended with its
        /// leading backslash, as in @"\A\B".
        /// </summary>
        private RegistryKey Open(string path = "") => Registry.CurrentUser.OpenSubKey(sub + path);

        /// <summary>Makes the test's key with a String value s = "text" and a DWord value n = 7.</summary>
        private RegistryKey Make()
        {
            var key = Registry.CurrentUser.CreateSubKey(sub);
            key.SetValue("s", "text", RegistryValueKind.String);
            key.SetValue("n", 7, RegistryValueKind.DWord);
            return key;
        }

        private static Steps Ok(params string[] lines)
        {
            var steps = Steps.Run(lines);
            // The step output serves as the failure message, so the step's own error is shown.
            Assert.True(steps.ExitCode == 0, steps.Output);
            return steps;
        }

        private static void Fails(string error, string line)
        {
            var steps = Steps.Run(line);
            Assert.Equal(1, steps.ExitCode);
            Assert.Contains("error: " + error, steps.Output);
        }

        [Fact]
        public void CreateKeyMakesTheKeyAndItsParents()
        {
            // Neither sub nor A nor B exists yet, so the step has to create every missing level.
            Ok($@"Registry.CreateKey Key={Key}\A\B");
            Assert.NotNull(Open(@"\A\B"));
        }

        [Fact]
        public void CreateValueWritesStringDWordAndDefaultValues()
        {
            Make().Close();
            Ok($"Registry.CreateValue Key={Key} ValueName=str RegistryValueKindMethod=String ValueData=hello",
                $"Registry.CreateValue Key={Key} ValueName=num RegistryValueKindMethod=DWord ValueData=42",
                $"Registry.CreateValue Key={Key} ValueName= RegistryValueKindMethod=String ValueData=dflt");
            var key = Open();
            Assert.Equal(RegistryValueKind.String, key.GetValueKind("str"));
            Assert.Equal("hello", key.GetValue("str"));
            Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("num"));
            // A DWord comes back as a boxed int, so it compares equal to 42.
            Assert.Equal(42, key.GetValue("num"));
            Assert.Equal("dflt", key.GetValue(""));
        }

        [Fact]
        public void DeleteKeyRemovesTheKeyWithItsSubkeys()
        {
            // The child subkey makes sure DeleteKey removes a key that is not empty.
            Make().CreateSubKey("child").Close();
            Ok($"Registry.DeleteKey Key={Key}");
            Assert.Null(Open());
        }

        [Fact]
        public void DeleteValueRemovesOnlyThatValue()
        {
            Make().Close();
            Ok($"Registry.DeleteValue Key={Key} ValueName=s");
            // Of s and n, only n remains.
            Assert.Equal(new[] { "n" }, Open().GetValueNames());
        }

        [Fact]
        public void GetValueListsNameTypeAndDataOfEachValue()
        {
            using (var key = Make())
                key.SetValue("b", new byte[] { 1, 2, 255 }, RegistryValueKind.Binary);
            var output = Ok($"Registry.GetValue Key={Key} ResultVar=vals").Output;
            Assert.Contains("dataset vals (3 rows): Name | Type | Data", output);
            Assert.Contains("s | String | text", output);
            Assert.Contains("n | DWord | 7", output);
            // Binary data is shown as two-digit uppercase hex bytes joined by spaces, so 1, 2, 255
            // becomes 01 02 FF.
            Assert.Contains("b | Binary | 01 02 FF", output);
        }

        [Fact]
        public void LoopValuesGivesOneRowPerIteration()
        {
            Make().Close();
            var output = Ok($"Registry.LoopValues Key={Key} ResultVar=row").Output;
            // Each iteration gets a one-row dataset, and the second one holds n.
            Assert.Contains("iteration 2\n  dataset row (1 rows): Name | Type | Data\n    n | DWord | 7", output.Replace("\r", ""));
            // Two values give exactly two iterations.
            Assert.DoesNotContain("iteration 3", output);
        }

        [Fact]
        public void ReadValuePutsTheDataInTheVariable()
        {
            Make().Close();
            Assert.Contains("variable v = 7", Ok($"Registry.ReadValue Key={Key} ValueName=n ResultVar=v").Output);
        }

        [Fact]
        public void RenameKeyMovesValuesAndSubkeys()
        {
            using (var key = Make().CreateSubKey("child"))
                key.SetValue("deep", "d");
            // NewName is only the last segment, so the key stays under top.
            Ok($"Registry.RenameKey Key={Key} NewName=renamed");
            Assert.Null(Open());
            // The key is read from top directly because the old path sub no longer exists.
            var renamed = Registry.CurrentUser.OpenSubKey(top + @"\renamed");
            Assert.Equal(7, renamed.GetValue("n"));
            Assert.Equal("d", renamed.OpenSubKey("child").GetValue("deep"));
        }

        [Fact]
        public void RenameValueKeepsDataAndKind()
        {
            Make().Close();
            Ok($"Registry.RenameValue Key={Key} ValueName=n NewName=m");
            var key = Open();
            Assert.Null(key.GetValue("n"));
            Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("m"));
            Assert.Equal(7, key.GetValue("m"));
        }

        [Fact]
        public void APathWithoutRootKeyFails()
        {
            Fails("RegistryError.NoRootKey", @"Registry.CreateKey Key=Software\X");
            Fails("RegistryError.NoRootKey", @"Registry.GetValue Key=Software\X ResultVar=v");
            Fails("RegistryError.NoRootKey", @"Registry.LoopValues Key=Software\X ResultVar=v");
        }

        [Fact]
        public void AKeyThatDoesNotExistFails()
        {
            Fails("RegistryError.FailedToFindKey", $"Registry.GetValue Key={Key} ResultVar=v");
            Fails("RegistryError.FailedToFindKey", $"Registry.LoopValues Key={Key} ResultVar=v");
            Fails("RegistryError.FailedToFindKey", $"Registry.DeleteKey Key={Key}");
            // A bare root key with no subkey path also gives FailedToFindKey.
            Fails("RegistryError.FailedToFindKey", "Registry.DeleteKey Key=HKEY_CURRENT_USER");
            // None of the failed steps may have created the key.
            Assert.Null(Open());
        }

        [Fact]
        public void AValueThatDoesNotExistFails()
        {
            Make().Close();
            Fails("RegistryError.FailedToFindValue", $"Registry.ReadValue Key={Key} ValueName=none ResultVar=v");
            Fails("RegistryError.FailedToFindValue", $"Registry.DeleteValue Key={Key} ValueName=none");
        }

        [Fact]
        public void RenamingOntoATakenNameFailsAndLosesNothing()
        {
            Make().CreateSubKey("child").Close();
            // Renaming child to its own name counts as taken.
            Fails("RegistryError.AlreadyExists", $@"Registry.RenameKey Key={Key}\child NewName=child");
            Fails("RegistryError.AlreadyExists", $"Registry.RenameValue Key={Key} ValueName=n NewName=s");
            // Renaming a value to its own name fails the same way.
            Fails("RegistryError.AlreadyExists", $"Registry.RenameValue Key={Key} ValueName=n NewName=n");
            // After the three failed renames, the subkey and both values must be unchanged.
            var key = Open();
            Assert.NotNull(key.OpenSubKey("child"));
            Assert.Equal(7, key.GetValue("n"));
            Assert.Equal("text", key.GetValue("s"));
        }

        [Fact]
        public void ADWordThatIsNoNumberFails()
        {
            Make().Close();
            Fails("RegistryError.InvalidData", $"Registry.CreateValue Key={Key} ValueName=d RegistryValueKindMethod=DWord ValueData=abc");
            // The rejected DWord must leave no value d behind.
            Assert.Null(Open().GetValue("d"));
        }
    }
}
