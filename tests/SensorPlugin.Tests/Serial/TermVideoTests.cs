/*
 * Checks the character buffer of a terminal screen without any display. A subclass turns the
 * refresh callbacks into no-ops, text is written at set positions, and ScreenString is split on
 * CRLF so single rows can be checked.
 */
using System;
using System.Runtime.InteropServices;
using SYRAVIO.Comm;
using Xunit;

namespace SensorPlugin.Tests.Serial
{
    public class TermVideoTests
    {
        /// <summary>
        /// The refresh overrides do nothing because only the buffer contents are checked.
        /// </summary>
        private class Screen : CTermVideo
        {
            public override void RefresScreen() { }
            public override void RefresCursor() { }
        }

        [Fact]
        public void WritingPastTheBottomRow_ScrollsUp_AndGoesOnInABlankRow()
        {
            var screen = new Screen { Scroll = true };
            // Row 24 is the last row here; 80 'A's fill it, and "BBBBB" goes past its end.
            screen.GotoXY(0, 24);
            screen.WriteStr(new string('A', 80) + "BBBBB");

            var rows = screen.ScreenString.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(new string('A', 80), rows[23]);
            // The 'A' row has scrolled up to row 23, and the new bottom row holds "BBBBB" padded
            // with spaces to 80 columns.
            Assert.Equal("BBBBB" + new string(' ', 75), rows[24]);
        }

        [Theory]
        [InlineData(SuperCom.TANSIACTION.cfANSIDELCHAR, "ABEF  ")]
        [InlineData(SuperCom.TANSIACTION.cfANSIINSCHAR, "AB  CDEF")]
        public void AnsiDeleteAndInsertChar_ShiftTheRestOfTheRow(SuperCom.TANSIACTION action, string row)
        {
            var screen = new Screen { TermType = SuperCom.TTERMTYPE.TT_ANSI };
            screen.GotoXY(0, 1);
            screen.WriteStr("ABCDEF");

            // The position is passed as a pointer, so it is laid out in unmanaged memory and freed
            // in finally.
            IntPtr pos = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SuperCom.TSCRPOS)));
            try
            {
                // The handler moves to X+1, Y+1: row 1, column 2 ('C').
                Marshal.StructureToPtr(new SuperCom.TSCRPOS { X = 1, Y = 0 }, pos, false);
                screen.OnTerminal(new OnTerminalEventArgs(0, (byte)action, 2, pos));
            }
            finally
            {
                Marshal.FreeHGlobal(pos);
            }

            // The expected rows show "CD" removed with two blanks at the end, or two blanks
            // inserted before 'C'.
            Assert.StartsWith(row, screen.ScreenString.Split(new[] { "\r\n" }, StringSplitOptions.None)[1]);
        }
    }
}
