/*
 * Join takes the separator as its receiver and places it only between items, and it throws on a
 * null sequence. SplitToInts skips empty and non-numeric entries and accepts another separator
 * character.
 */
using System;
using Xunit;

public class ExtensionMethodsTests
{
    [Fact]
    public void JoinPutsTheSeparatorOnlyBetweenItems()
    {
        Assert.Equal("1, 2, 3", ", ".Join(new[] { 1, 2, 3 }));
        Assert.Equal("", ", ".Join(new string[0]));
        Assert.Throws<ArgumentNullException>(() => ", ".Join<int>(null));
    }

    [Fact]
    public void SplitToIntsDropsBadEntries()
    {
        Assert.Equal(new[] { 1, -2, 3 }, "1,,x,-2,3,".SplitToInts());
        Assert.Equal(new[] { 4, 5 }, "4;5".SplitToInts(';'));
    }
}
