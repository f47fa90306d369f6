using Blenders.Services;
using Xunit;

namespace Blenders.Tests;

public class SearchMatchTests
{
    [Fact]
    public void FindIgnoresCaseAndAccentsAndGivesTheMatchedLength()
    {
        Assert.Equal((7, 4), SearchMatch.Find("Escena Café final", "CAFE"));
        // A decomposed "é" is two chars in the text against one in the query.
        Assert.Equal((0, 5), SearchMatch.Find("Cafe\u0301 final", "café"));
    }

    [Fact]
    public void FindGivesNoMatchForAMissOrAnEmptyQuery()
    {
        Assert.Equal((-1, 0), SearchMatch.Find("Escena", "cubo"));
        Assert.Equal((-1, 0), SearchMatch.Find("Escena", ""));
    }
}
