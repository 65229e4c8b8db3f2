/*
 * Checks that WMIQuery rejects missing WQL, or a remote scope without Username, with exit code 1
 * and an "error: 0:" message.
 */
using Xunit;

namespace Tests
{
    public class WMITests
    {
        [Fact]
        public void AQueryIsRefusedBeforeAnyConnectionWithoutWqlOrARemoteUser()
        {
            var noWql = Steps.Run(@"WMI.WMIQuery Namespace=root\cimv2 Dataset=wmi1");
            Assert.Equal(1, noWql.ExitCode);
            Assert.Contains("error: 0: The property WQL needs a value.", noWql.Output);

            // The doubled quotes in the verbatim string become literal quotes, so the spaced WQL
            // stays one value.
            var noUser = Steps.Run(@"WMI.WMIQuery WQL=""SELECT * FROM Win32_Service"" Namespace=root\cimv2 Dataset=wmi2 MachineScope=Remote Machinename=localhost");
            Assert.Equal(1, noUser.ExitCode);
            Assert.Contains("error: 0: The property Username needs a value.", noUser.Output);
        }
    }
}
