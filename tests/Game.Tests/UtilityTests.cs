/*
 * Calls the game's static utilities directly, with no scene: string encryption with a key, MD5 and
 * hex helpers, spreading upgrade stats over levels, and weighted drops. It also runs an NTP query
 * answered by a local UDP server on its own thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Crypt;
using Utils;
using Xunit;

// The utilities the game's data rests on: crypt and compression, hashes, stat spreading, drops, NTP time.
public class UtilityTests
{
    [Fact]
    public void CryptedStringsComeBackOnlyWithTheirKey()
    {
        var crypted = CryptUtils.EncryptString("{\"mission_1\": \"ok\"}", 60689136u);

        Assert.Equal("{\"mission_1\": \"ok\"}", CryptUtils.DecryptString(crypted, 60689136u));
        // A wrong key is expected to throw rather than return some other text.
        Assert.ThrowsAny<Exception>(() => CryptUtils.DecryptString(crypted, 12345u));
    }

    [Fact]
    public void StringUtilsHashAndHex()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", StringUtils.GetMD5("abc"));

        var bytes = new byte[2];
        Assert.True(StringUtils.HexStringToByteArray("0aff", ref bytes));
        Assert.Equal("0aff", StringUtils.ByteArrayToHexString(bytes));
        // A non-hex character makes the parse return false.
        Assert.False(StringUtils.HexStringToByteArray("0zz0", ref bytes));
        Assert.Equal(new[] { "abc", "de" }, StringUtils.SplitString("abcde", 3));
    }

    [Fact]
    public void UnitUpgradeStatsSpreadOverLevels()
    {
        // Each stat's total spreads over three levels: 6 as 1, 2, 3; 3 as 1 each; 9 as 3 each. The
        // two calls below are expected to throw.
        var levels = UnitUpgradeInfoConverter.Convert(6, 3, 9, 3);

        Assert.Equal(new[] { 1, 2, 3 }, new[] { levels[0, 0], levels[0, 1], levels[0, 2] });
        Assert.Equal(new[] { 1, 1, 1 }, new[] { levels[1, 0], levels[1, 1], levels[1, 2] });
        Assert.Equal(new[] { 3, 3, 3 }, new[] { levels[2, 0], levels[2, 1], levels[2, 2] });
        Assert.Throws<ArgumentException>(() => UnitUpgradeInfoConverter.Convert(10, 3, 3, 3));
        Assert.Throws<ArgumentException>(() => UnitUpgradeInfoConverter.Convert(1, 0, 0, 0));
    }

    [Fact]
    public void DropsFollowTheirWeights()
    {
        var weights = new[] { 0, 5, 0 };
        for (var i = 0; i < 20; i++)
        {
            // Only index 1 has a non-zero weight, so all twenty draws give b; with zero entries
            // the drop is null.
            Assert.Equal("b", DropManager.GenerateDrop(3, n => "abc".Substring(n, 1), n => weights[n]));
        }
        Assert.Null(DropManager.GenerateDrop(0, n => "x", n => 1));
    }

    [Fact]
    public void NtpOperationReadsTheServersTime()
    {
        var now = DateTime.UtcNow;
        using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            // Binding to port 0 lets the system pick a free port, which is read back here for the
            // client.
            var port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
            var answer = new Thread(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                server.Receive(ref from);
                var reply = new byte[48];
                // Seconds since 1900, the NTP epoch, are written big-endian into bytes 40 to 43,
                // the seconds of the transmit timestamp; the fraction stays zero.
                var seconds = (uint)(now - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                reply[40] = (byte)(seconds >> 24);
                reply[41] = (byte)(seconds >> 16);
                reply[42] = (byte)(seconds >> 8);
                reply[43] = (byte)seconds;
                server.Send(reply, reply.Length, from);
            });
            answer.Start();

            var operation = new NTPOperation("localhost", port, new Random(1), 0, TimeSpan.FromSeconds(1));
            operation.Start();
            Assert.True(SpinWait.SpinUntil(() => operation.IsDone, 10000));

            Assert.True(operation.Result.IsSuccess);
            // The reply leaves out the fraction of a second, so the result is checked within one
            // second of now.
            Assert.InRange((operation.Result.Result - now).TotalSeconds, -1, 1);
        }
    }
}
