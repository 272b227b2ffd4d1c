/*
 * Checks that EscapeArguments quotes a command line, and that TimedCache can be marked obsolete.
 */
using Xunit;
using static RensaRix.Shared.Utilities;

namespace RensaRix.Tests;

public class UtilitiesTests
{
    [Fact]
    public void EscapeArguments_QuotesTheTunnelServiceCommandLine()
    {
        Assert.Equal(@"""C:\Program Files\RensaRix\RensaRix.exe"" /service ""C:\x y\RensaRix.conf"" 42",
            EscapeArguments(@"C:\Program Files\RensaRix\RensaRix.exe", "/service", @"C:\x y\RensaRix.conf", "42"));
        // Traced case: a"b" becomes a quoted string with escaped inner quotes, an empty argument
        // becomes "", and a trailing backslash is doubled before the closing quote.
        Assert.Equal(@"""a \""b\"""" """" ""c d\\""", EscapeArguments("a \"b\"", "", @"c d\"));
    }

    [Fact]
    public void EscapeArguments_RefusesNullAndLineBreaks()
    {
        Assert.Throws<ArgumentNullException>(() => EscapeArguments("a", null));
        Assert.Throws<ArgumentOutOfRangeException>(() => EscapeArguments("a\nb"));
    }

    [Fact]
    public void TimedCache_ExpiresSoTheServersAreFetchedAgain()
    {
        var servers = new List<string> { "one" };
        var cache = new TimedCache<List<string>>(servers, TimeSpan.FromMinutes(5));
        Assert.False(cache.IsExpired());
        Assert.Same(servers, cache.Data);

        // Once marked obsolete, Data returns null but GetData still returns the stored list.
        cache.Obsolete();
        Assert.True(cache.IsExpired());
        Assert.Null(cache.Data);
        Assert.Same(servers, cache.GetData());

        // A cache created with null data counts as expired from the start.
        Assert.True(new TimedCache<List<string>>(null, TimeSpan.FromMinutes(5)).IsExpired());
    }
}
