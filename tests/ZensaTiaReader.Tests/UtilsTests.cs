/*
 * Pins the hex format of Utils: upper-case pairs joined by single spaces, parsing that ignores
 * case and extra spaces, empty results for null or empty input, and FormatException on a non-hex
 * token.
 */
using System;
using VelmeTo;
using Xunit;

namespace ZensaTiaReader.Tests;

public class UtilsTests
{
    [Fact]
    public void Hex_text_and_bytes_convert_both_ways()
    {
        Assert.Equal("3A 1F 00", Utils.BytesToHex([0x3A, 0x1F, 0x00]));
        Assert.Equal(new byte[] { 0x3A, 0x1F, 0x00 }, Utils.HexToBytes(" 3a  1F 00 "));
        Assert.Equal(string.Empty, Utils.BytesToHex(null));
        Assert.Empty(Utils.HexToBytes(""));
    }

    [Fact]
    public void A_token_that_is_not_hex_throws()
    {
        Assert.Throws<FormatException>(() => Utils.HexToBytes("3A ZZ"));
    }
}
