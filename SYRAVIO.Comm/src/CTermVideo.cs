/*
 * Keeps a character grid and cursor for a terminal screen and applies the edits a terminal needs:
 * writing text with wrap and optional scroll, inserting and deleting characters and lines,
 * scrolling and clearing. Each public edit ends by calling the abstract RefresScreen, and GotoXY
 * calls RefresCursor, so a subclass only has to draw. OnTerminal receives SuperCom terminal events
 * and, by TermType, passes them to the VT52 or ANSI handler. The handler turns one-based terminal
 * positions into grid calls and writes the resulting position back to the event. m_Lock guards the
 * grid and cursor inside the edit methods.
 */
using System;
using System.Text;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Character grid screen; subclasses draw it through RefresScreen and RefresCursor. Coordinates
    /// are zero-based, row first.
    /// </summary>
    public abstract class CTermVideo
    {
        // Fields

        private int m_ScreenLeft;
        /// <summary>
        /// Left and Top are never assigned, so the grid always starts at row 0, column 0; loops
        /// that start at a literal 0 rely on this.
        /// </summary>
        private int m_ScreenTop;
        /// <summary>
        /// False by default: writing then stops at the end of the last row instead of scrolling.
        /// </summary>
        private bool bScroll;
        /// <summary>
        /// Indexed [row, column]; init sizes it from the inclusive bottom and right bounds.
        /// </summary>
        private char[,] m_scr;
        /// <summary>
        /// Cursor row and column, zero-based; GotoXY and DoWriteStr keep both inside the grid.
        /// </summary>
        private int m_Line;
        private int m_Col;
        /// <summary>
        /// Inclusive last column and row, so the defaults give an 80 by 25 grid.
        /// </summary>
        private int m_ScreenRight = 79;
        private int m_ScreenBottom = 24;
        private bool m_LocalEcho = true;
        /// <summary>
        /// Guards m_scr and the cursor. Monitor locks are reentrant, so ScrollUp can lock again
        /// while DoWriteStr already holds the lock.
        /// </summary>
        private object m_Lock = new object();
        /// <summary>
        /// Separator between rows in ScreenString; WherePos counts its length, so the two offsets
        /// stay in step.
        /// </summary>
        private string m_VideoNewLine = "\r\n";
        private char m_VideoFillChar = ' ';
        /// <summary>
        /// Chooses which handler OnTerminal uses; VT52 unless changed.
        /// </summary>
        private SuperCom.TTERMTYPE m_TermType = SuperCom.TTERMTYPE.TT_VT52;

        /// <summary>
        /// First and last rows touched by the most recent DoWriteStr; init sets them to the whole
        /// screen.
        /// </summary>
        int chgLineFrom;
        int chgLineTo;

        //// Methods
        private void init()
        {
                chgLineFrom = m_ScreenTop;
                chgLineTo = m_ScreenBottom;

                // Indices run from 0 to Right/Bottom inclusive, e.g. 80x25 for the defaults 79 and
                // 24.
                m_scr = new char[(m_ScreenBottom + 1), (m_ScreenRight + 1)];//redim

                // Runs during construction, before a caller can change VideoFillChar, so a new
                // grid is always filled with spaces.
                FillScreenWithChar(m_VideoFillChar);                   
        }

        // Methods
        public CTermVideo()
        {
            // Uses the field defaults: 80 columns and 25 rows.
            init();
        }

        /// <summary>
        /// Lines and Columns must be at least 1, or the array sizes become invalid.
        /// </summary>
        public CTermVideo(int Lines, int Columns)
        {
            m_ScreenRight = Columns - 1;
            m_ScreenBottom = Lines - 1; 
            init();
        }

        /// <summary>
        /// Changing it affects ScreenString and WherePos from then on; it is read and set without
        /// the lock.
        /// </summary>
        public string VideoNewLine
        {
            get
            {
                return m_VideoNewLine;
            }
            set
            {
                m_VideoNewLine = value;
            }
        }

        /// <summary>
        /// Used by later clears, deletes and inserts; cells already on screen keep their
        /// characters.
        /// </summary>
        public char VideoFillChar
        {
            get
            {
                return m_VideoFillChar;
            }
            set
            {
                m_VideoFillChar = value;
            }
        }

        /// <summary>
        /// Takes no lock and does not refresh; FillScreen adds both, and init calls it during
        /// construction.
        /// </summary>
        private void FillScreenWithChar(char cch)
        {
            for (int y = m_ScreenTop; y <= m_ScreenBottom; y++)
            {
                for (int x = m_ScreenLeft; x <= m_ScreenRight; x++)
                {
                    m_scr[y, x] = cch;
                }
            }  
        }

        public void FillScreen(char cch)
        {
            lock (m_Lock)
            {
                FillScreenWithChar(cch);
                RefresScreen();
            }
        }

        /// <summary>
        /// Called by the edit methods, often while m_Lock is held. Because the lock is reentrant,
        /// an implementation can read ScreenString on the same thread, but waiting there on another
        /// thread that needs the lock would block.
        /// </summary>
        public abstract void RefresScreen();

        /// <summary>
        /// Called by GotoXY while m_Lock is held.
        /// </summary>
        public abstract void RefresCursor();

        public string ScreenString
        {
            get
            {
                // The grid is copied under the lock, so no locked write can change it halfway
                // through the copy.
                StringBuilder sbRet = new StringBuilder();
                int x;
                int y;
                lock (m_Lock)
                {
                    for (y = m_ScreenTop; y <= m_ScreenBottom; y++)
                    {
                        for (x = m_ScreenLeft; x <= m_ScreenRight; x++)
                            sbRet.Append(m_scr[y, x]);
                        // No separator after the last row, so an 80x25 screen gives 25*80 +
                        // 24*NewLine.Length characters.
                        if (y < m_ScreenBottom)
                            sbRet.Append(m_VideoNewLine);
                    }
                }  
                return sbRet.ToString();
            }
        }

        /// <summary>
        /// Offset of the cursor within ScreenString: each full row counts its width plus the
        /// separator, e.g. row 2 col 5 with "\r\n" gives 2*82+5 = 169.
        /// </summary>
        public int WherePos
        {
            get
            {
                int iTemp = 0;
                int y;
                lock (m_Lock)
                {
                    for (y = m_ScreenTop; y < m_Line; y++)
                        iTemp += m_ScreenRight + 1 + m_VideoNewLine.Length;
                    iTemp += m_Col;
                }   
                return iTemp;
            }
        }

        /// <summary>
        /// An out-of-range coordinate is ignored on its own axis; the other axis still moves.
        /// </summary>
        public void GotoXY(int x, int y)
        {
            lock (m_Lock)
            {
                if ((x >= m_ScreenLeft) && (x <= m_ScreenRight))
                    m_Col = x;
                if ((y >= m_ScreenTop) && (y <= m_ScreenBottom))
                    m_Line = y;

                // RefresCursor runs even when neither coordinate was in range and the cursor did
                // not move.
                RefresCursor();
            }
        }

        /// <summary>
        /// WhereX and WhereY read the zero-based cursor without taking the lock.
        /// </summary>
        public int WhereX
        {
            get
            {
                return this.m_Col;
            }
        }

        public int WhereY
        {
            get
            {
                return this.m_Line;
            }
        }

        public SuperCom.TTERMTYPE TermType
        {
            get
            {
                return m_TermType;
            }
            set
            {
                m_TermType = value;
            }
        }

        public bool LocalEcho
        {
            get
            {
                return m_LocalEcho;
            }
            set
            {
                m_LocalEcho = value;
            }
        }

        /// <summary>
        /// The four bound properties are read-only and inclusive; Right and Bottom come from the
        /// constructor.
        /// </summary>
        public int ScreenLeft
        {
            get
            {
                return m_ScreenLeft;
            }
        }

        public int ScreenRight
        {
            get
            {
                return m_ScreenRight;
            }
        }

        public int ScreenTop
        {
            get
            {
                return m_ScreenTop;
            }
        }

        public int ScreenBottom
        {
            get
            {
                return m_ScreenBottom;
            }
        }

        /// <summary>
        /// Returns the number of characters consumed; when scrolling is off, writing stops at the
        /// end of the last row.
        /// </summary>
        private int DoWriteStr(string sText)
        {
            char cch;
            int i = 0;
            // A null sText throws NullReferenceException here. An empty one writes nothing, leaves
            // the cursor where it was and returns 0.
            int lText = sText.Length;
            // Position is read before the lock, so a concurrent GotoXY in between is not seen
            // here.
            int y = chgLineFrom = m_Line;
            int x = m_Col;

            lock (m_Lock)
            {
                // Example on 80 columns with the cursor at row 24, column 78, writing "abc": 'a'
                // goes to column 78 and 'b' to 79, which wraps to row 25, clamped to row 24,
                // column 0. With Scroll off the loop stops and returns 2. With Scroll on the grid
                // moves up and 'c' lands at row 24, column 0.
                while (i < lText)
                {
                    cch = sText[i++];
                    m_scr[y, x] = cch;
                    x++;
                    if (x > m_ScreenRight)
                    {
                        x = m_ScreenLeft;
                        y++;
                    }
                    // After wrapping past the bottom the cursor stays on the last row, column
                    // Left.
                    if (y > m_ScreenBottom)
                    {
                        y = m_ScreenBottom;
                        x = m_ScreenLeft;
                        if (!bScroll)
                            break;
                        // ScrollUp takes m_Lock again, already held here, and calls RefresScreen
                        // for each scroll.
                        ScrollUp();
                    }
                }   

                // Cursor ends just after the last written character.
                chgLineTo = m_Line = y;
                m_Col = x;
            }
            return i;
        }

        public int WriteLnStr(string sText)
        {
            // The returned count covers sText only; the line break is a cursor move, not a written
            // character.
            int iRet = DoWriteStr(sText);
            // Moving beyond the bottom row is ignored by GotoXY, so the cursor then stays on that
            // row.
            GotoXY(m_ScreenLeft, m_Line + 1);
            RefresScreen();
            return iRet;
        }

        public int WriteStr(string sText)
        {
            // Refreshes once after the whole string, outside the lock.
            int iRet = DoWriteStr(sText);
            RefresScreen();
            return iRet; ;
        }

        public int WriteChar(char cch)
        {
            // Always returns 1, because DoWriteStr stores the character before it checks the
            // bottom edge.
            return WriteStr(Convert.ToString(cch) );
        }

        public int WriteLnChar(char cch)
        {
            return WriteLnStr(Convert.ToString(cch));
        }
                        
        /// <summary>
        /// Removes the cursor row: each row below moves up one and the bottom row is filled. With
        /// the cursor on row 22 of 25, rows 23 and 24 move to 22 and 23 and row 24 is blanked; the
        /// cursor does not move.
        /// </summary>
        public void LineDelete()
        {
            int i, j, k;
            lock (m_Lock)
            {
                for (i = m_Line; i < m_ScreenBottom; i++)
                {
                    for (j = 0; j <= m_ScreenRight; j++)
                        m_scr[i, j] = m_scr[i + 1, j];
                }
                for (k = 0; k <= m_ScreenRight; k++) m_scr[m_ScreenBottom, k] = m_VideoFillChar;
                RefresScreen();
            }   
        }

        /// <summary>
        /// Opens a blank row at the cursor. Copying runs from the bottom up, so no row is
        /// overwritten before it moves, and the bottom row's text is lost.
        /// </summary>
        public void LineInsert()
        {
            int i, j, k;
            lock (m_Lock)
            {
                for (i = m_ScreenBottom - 1; i >= m_Line; i--)
                {
                    for (j = 0; j <= m_ScreenRight; j++)
                        m_scr[i + 1, j] = m_scr[i, j];
                }
                for (k = 0; k <= m_ScreenRight; k++) m_scr[m_Line, k] = m_VideoFillChar;
                RefresScreen();
            }
        }

        /// <summary>
        /// Drops row Top and fills the bottom row, whatever the cursor row; the cursor stays where
        /// it is.
        /// </summary>
        public void ScrollUp()
        {
            int i, j, k;
            lock (m_Lock)
            {
                for (i = m_ScreenTop; i < m_ScreenBottom; i++)
                {
                    for (j = 0; j <= m_ScreenRight; j++)
                        m_scr[i, j] = m_scr[i + 1, j];
                }
                for (k = 0; k <= m_ScreenRight; k++) m_scr[m_ScreenBottom, k] = m_VideoFillChar;
                RefresScreen();
            }   
        }

        /// <summary>
        /// Rows move down, copied from the bottom up so none is overwritten before use; row Bottom
        /// is lost and row Top is filled.
        /// </summary>
        public void ScrollDown()
        {
            int i, j, k;
            lock (m_Lock)
            {
                for (i = m_ScreenBottom - 1; i >= m_ScreenTop; i--)
                {
                    for (j = 0; j <= m_ScreenRight; j++)
                        m_scr[i + 1, j] = m_scr[i, j];
                }
                for (k = 0; k <= m_ScreenRight; k++) m_scr[m_ScreenTop, k] = m_VideoFillChar;
                RefresScreen();
            }
            
        }

        /// <summary>
        /// Shifts the cursor row right from the cursor column, losing the last column's character.
        /// Looping from the right end keeps each character from being overwritten before it moves.
        /// </summary>
        public void CharInsert()
        {
            int i;
            lock (m_Lock)
            {
                for (i = m_ScreenRight - 1; i >= m_Col; i--)
                    m_scr[m_Line, (i + 1)] = m_scr[m_Line, i];
                m_scr[m_Line, m_Col] = m_VideoFillChar;
                RefresScreen();
            }
        }

        /// <summary>
        /// Pulls the characters after the cursor one column left; the character at the cursor is
        /// lost and the last column is filled.
        /// </summary>
        public void CharDelete()
        {
            int i;
            lock (m_Lock)
            {
                for (i = m_Col; i < m_ScreenRight; i++)
                    m_scr[m_Line, i] = m_scr[m_Line, (i + 1)];
                m_scr[m_Line, m_ScreenRight] = m_VideoFillChar;
                RefresScreen();
            }
        }

        /// <summary>
        /// The cursor position is kept.
        /// </summary>
        public void ClrScr()
        {
            FillScreen(m_VideoFillChar);
        }

        /// <summary>
        /// Fills from the cursor column, inclusive, to the right edge; other rows and the cursor
        /// are unchanged.
        /// </summary>
        public void ClrEol()
        {
            int i;
            int j;

            lock (m_Lock)
            {
                i = m_Line;
                for (j = m_Col; j <= m_ScreenRight; j++)
                    m_scr[i, j] = m_VideoFillChar;
                RefresScreen();
            }
            
        }

        /// <summary>
        /// DoWriteStr reads it at the bottom edge, so a change takes effect on the next write.
        /// </summary>
        public bool Scroll
        {
            get
            {
                return bScroll;
            }
            set
            {
                bScroll = value;
            }
        }

        // VT52

        private void VT52_Clear(bool bClearAll)
        {
            int x;
            int y;

            // Clearing the whole screen keeps the cursor where it was.
            if (bClearAll)
            {
                y = WhereY;
                x = WhereX;
                ClrScr();
                GotoXY(x, y);
            }
            else
                ClrEol();
        }

        /// <summary>
        /// Clamps a one-based position to 1..80 and 1..25, whatever the actual screen size.
        /// </summary>
        private void VT52_CheckXY(ref SuperCom.TSCRPOS ScrPos)
        {
            if (ScrPos.Y > 25)
                ScrPos.Y = 25;
            if (ScrPos.X > 80)
                ScrPos.X = 80;
            if (ScrPos.Y < 1)
                ScrPos.Y = 1;
            if (ScrPos.X < 1)
                ScrPos.X = 1;
        }

        /// <summary>
        /// Terminal positions are one-based; the grid is zero-based.
        /// </summary>
        private void VT52_GotoXY(ref SuperCom.TSCRPOS ScrPos)
        {
            GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
        }

        /// <summary>
        /// Converts the zero-based cursor back to the terminal's one-based form, so column 0
        /// becomes 1.
        /// </summary>
        private void VT52_GetXY(ref SuperCom.TSCRPOS ScrPos)
        {
            ScrPos.X = (short)(WhereX + 1);
            ScrPos.Y = (short)(WhereY + 1);
        }

        private void VT52_UserFunction(int Com, byte[] VT52Msg)
        {
            // Only the first byte of the message is read; an empty array throws
            // IndexOutOfRangeException.
            char cch = Convert.ToChar(VT52Msg[0]);
            switch (cch)
            {
                case 'Z':
                    // Reply to the identify request: ESC, '/', 'Z'.
                    SuperCom.ComWrite(Com, (byte)27);  // "\x1B\/Z"
                    SuperCom.ComWrite(Com, (byte)47);
                    SuperCom.ComWrite(Com, (byte)90);
                    break;
                // '<', 'P', 'Q', 'R', 'S' and any other byte send nothing and change nothing.
                case '<':
                    break;
                case 'P':
                    break;
                case 'Q':
                    break;
                case 'R':
                    break;
                case 'S':
                    break;
            }
        }

        /// <summary>
        /// Always returns 0; the position, possibly changed, is written back to the event.
        /// </summary>
        public int HandleTerminalVT52(OnTerminalEventArgs e)
        {
            // An event code with no case below leaves Pos as received.
            SuperCom.TVT52ACTION VT52Act = (SuperCom.TVT52ACTION)e.EventCode;
            SuperCom.TSCRPOS Pos = e.ScrPos;

            switch (VT52Act)
            {
                case SuperCom.TVT52ACTION.cfVT52GETXY:
                    VT52_GetXY(ref Pos);
                    break;
                case SuperCom.TVT52ACTION.cfVT52GOTOXY:
                    VT52_GotoXY(ref Pos);
                    break;
                case SuperCom.TVT52ACTION.cfVT52CHECKXY:
                    VT52_CheckXY(ref Pos);
                    break;
                case SuperCom.TVT52ACTION.cfVT52CLEAREOS:
                    VT52_Clear(true);
                    break;
                case SuperCom.TVT52ACTION.cfVT52CLEAREOL:
                    VT52_Clear(false);
                    break;
                case SuperCom.TVT52ACTION.cfVT52USER:
                    VT52_UserFunction(e.ComId, e.Msg);
                    break;				
            }
            // Handlers change only the local Pos, so it is stored back to make GetXY and CheckXY
            // results reach the caller.
            e.ScrPos = Pos;
            return 0;
        }



        // ANSI

        private void ANSI_ClearScr(ref SuperCom.TSCRPOS ScrPos, short nClearCode)
        {
            int i;

            // nClearCode comes from the event's wParam; codes other than 0, 1 and 2 do nothing.
            switch (nClearCode)
            {
                case 0:
                    // Clears from the current cursor, not from ScrPos, to the end of its row, then
                    // each grid row from ScrPos.Y + 1 down.
                    ClrEol();
                    // Rows past the screen bottom are skipped by GotoXY, so the loop is safe up to
                    // 25 on smaller screens.
                    for (i = ScrPos.Y + 1; i <= 25; i++)
                    {
                        GotoXY(ScreenLeft, i);
                        ClrEol();
                    }
                    // Moves to column ScrPos.X + 1, row ScrPos.Y + 1; an out-of-range value leaves
                    // that axis unchanged.
                    GotoXY(ScrPos.X + 1, ScrPos.Y + 1);
                    break;
                case 1:
                    // Clears grid rows 1 through ScrPos.Y - 1 one by one; with ScrPos.Y at 1 or
                    // less the loop does nothing.
                    for (i = 1; i < ScrPos.Y; i++)
                    {
                        GotoXY(ScreenLeft, i);
                        ClrEol();
                    }
                    GotoXY(ScreenLeft, ScrPos.Y + 1);
                    // Writes spaces over the line start up to the cursor column, which moves the
                    // cursor; it is restored afterwards.
                    for (i = 1; i <= ScrPos.X; i++)
                        WriteChar((char)32);//' '
                    GotoXY(ScrPos.X + 1, ScrPos.Y + 1);
                    break;
                case 2:
                    // ClrScr does not move the cursor; only the returned position is reset to 1,1,
                    // which HandleTerminalANSI writes back to the event.
                    ClrScr();
                    ScrPos.X = 1;
                    ScrPos.Y = 1;
                    break;
            }
        }

        private void ANSI_ClearEol(ref SuperCom.TSCRPOS ScrPos, short nClearCode)
        {
            int i, iCount;
            switch (nClearCode)
            {
                case 0:
                    ClrEol();
                    break;
                case 1: case 2:
                    // Code 1 writes ScrPos.X spaces from the row start and code 2 writes 80,
                    // whatever the screen width.
                    if (nClearCode == 1 )
                            iCount = ScrPos.X;
                        else
                            iCount = 80;
                    GotoXY(ScreenLeft, ScrPos.Y + 1);
                    // Each WriteChar goes through DoWriteStr and RefresScreen. On an 80-column row
                    // the 80th space wraps the cursor to the next row before GotoXY moves it. On
                    // the bottom row with Scroll on, that wrap also scrolls the screen up.
                    for (i = 1; i <= iCount; i++)
                        WriteChar((char)32);//' '
                    GotoXY(ScrPos.X + 1, ScrPos.Y + 1);
                    break;
            }
        }

        private void ANSI_DeleteChar(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
          // Deleting starts at column ScrPos.X + 1, row ScrPos.Y + 1; each CharDelete pulls the
          // rest of the row one column left, so nCount 3 removes three characters.
          GotoXY(ScrPos.X + 1, ScrPos.Y + 1);
          for (int I = 0; I < nCount; I++)
              CharDelete();
        }

        private void ANSI_DeleteLine(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            GotoXY(ScrPos.X + 1, ScrPos.Y + 1);
            // nCount of zero or less does nothing.
            for(int I=0; I<nCount; I++)
                LineDelete();  			
        }

        private void ANSI_InsertChar(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            // Each CharInsert pushes the row right from the same column, so nCount blanks open
            // there and the last nCount characters of the row are lost.
            GotoXY(ScrPos.X + 1, ScrPos.Y + 1);
            for (int I = 0; I < nCount; I++)
                CharInsert();  
        }

        private void ANSI_InsertLine(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            // Each LineInsert opens a blank row at the cursor row and pushes later rows toward the
            // bottom, where they are lost.
            GotoXY(ScrPos.X + 1, ScrPos.Y + 1);
            for (int I = 0; I < nCount; I++)
                LineInsert();               
        }

        private void ANSI_ScrollUp(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            // ScrPos is not used; the whole grid scrolls nCount times whatever the cursor row,
            // refreshing on each scroll.
            for(int I=0; I<nCount; I++)
                ScrollUp();        
        }

        private void ANSI_ScrollDown(ref SuperCom.TSCRPOS ScrPos, short nCount)
        {
            // Like ANSI_ScrollUp, it ignores ScrPos and scrolls the whole grid nCount times.
            for (int I = 0; I < nCount; I++)
                ScrollDown();             
        }

        private void ANSI_SetVideo(short VideoAction)
        {
            switch (VideoAction)
            {
                case 0:
                    break;
                case 30:
                    break;
                case 40:
                    break;
            }
        }

        /// <summary>
        /// Same one-based 1..80, 1..25 clamp as the VT52 handler.
        /// </summary>
        private void ANSI_CheckXY(ref SuperCom.TSCRPOS ScrPos)
        {
            if (ScrPos.Y > 25)
                ScrPos.Y = 25;
            if (ScrPos.X > 80)
                ScrPos.X = 80;
            if (ScrPos.Y < 1)
                ScrPos.Y = 1;
            if (ScrPos.X < 1)
                ScrPos.X = 1;
        }

        private void ANSI_GotoXY(ref SuperCom.TSCRPOS ScrPos)
        {
            GotoXY(ScrPos.X - 1, ScrPos.Y - 1);
        }

        /// <summary>
        /// Same one-based conversion as VT52_GetXY.
        /// </summary>
        private void ANSI_GetXY(ref SuperCom.TSCRPOS ScrPos)
        {
            ScrPos.X = (short)(WhereX + 1);
            ScrPos.Y = (short)(WhereY + 1);
        }

        private void ANSI_UserFunction(int Com, byte[] ANSIMsg)
        {
        }

        public int HandleTerminalANSI(OnTerminalEventArgs e)
        {
            // EventCode selects the action, and wParam carries its count or clear code.
            int Code = e.EventCode;
            SuperCom.TSCRPOS Pos = e.ScrPos;

            SuperCom.TANSIACTION ANSI = (SuperCom.TANSIACTION)Code;
            
            switch (ANSI)
            {
                case SuperCom.TANSIACTION.cfANSIGETXY:
                    ANSI_GetXY(ref Pos);
                    break;
                case SuperCom.TANSIACTION.cfANSIGOTOXY:
                    ANSI_GotoXY(ref Pos);
                    break;
                case SuperCom.TANSIACTION.cfANSICHECKXY:
                    ANSI_CheckXY(ref Pos);
                    break;
                case SuperCom.TANSIACTION.cfANSICLEARSCR:
                    ANSI_ClearScr(ref Pos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSICLEAREOL:
                    ANSI_ClearEol(ref Pos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIDELCHAR:
                    ANSI_DeleteChar(ref Pos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIDELLINE:
                    ANSI_DeleteLine(ref Pos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIINSCHAR:
                    ANSI_InsertChar(ref Pos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIINSLINE:
                    ANSI_InsertLine(ref Pos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfSCROLLDOWN:
                    ANSI_ScrollDown(ref Pos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfSCROLLUP:
                    ANSI_ScrollUp(ref Pos, e.wParam);
                    break;
                case SuperCom.TANSIACTION.cfANSIUSER:
                    ANSI_UserFunction(e.ComId, e.Msg);
                    break;				
            }
            // Written back so GetXY and CheckXY answers, and the reset after clear code 2, reach
            // the caller.
            e.ScrPos = Pos;
            return 0;
        }

        /// <summary>
        /// RetCode stays -1 when the terminal type is neither VT52 nor ANSI.
        /// </summary>
        public void OnTerminal(OnTerminalEventArgs e)
        {
            // Both handlers return 0, so a 0 after the call means a handler ran.
            e.RetCode = -1;
            if (TermType == SuperCom.TTERMTYPE.TT_VT52)
            {
                e.RetCode = HandleTerminalVT52(e);
                return;
            }
            if (TermType == SuperCom.TTERMTYPE.TT_ANSI)
            {
                e.RetCode = HandleTerminalANSI(e);
                return;
            }
        }
    }
}
