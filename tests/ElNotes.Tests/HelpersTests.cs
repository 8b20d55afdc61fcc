using System.Windows.Input;
using Xunit;

namespace ElNotes.Tests
{
    public class HelpersTests
    {
        // The launcher forwards "-a F9"; MainWindow turns the key into the recording hotkey.
        [Theory]
        [InlineData("F9", Key.F9)]
        [InlineData("f9", Key.F9)]
        [InlineData("F7", Key.F7)]
        [InlineData("f24", Key.F24)]
        [InlineData("F1", Key.NoName)]
        [InlineData("F6", Key.NoName)]
        [InlineData("", Key.NoName)]
        [InlineData(null, Key.NoName)]
        public void GetKeyReadsOnlyF7ToF24WhateverTheirCase(string text, Key expected)
        {
            Assert.Equal(expected, Helpers.GetKey(text));
        }
    }
}
