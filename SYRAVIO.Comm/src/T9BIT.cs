/*
 * Sends 9-bit (address/data) frames over a SuperCom port by changing the parity setting byte by
 * byte. Parity letters are looked up in two 256-entry tables built once in the constructor, or
 * chosen as 'M'/'S' in the conditional variant. Before each parity change the code busy-waits
 * until the transmit buffers drain. A new setting therefore never applies to bytes still queued.
 */
namespace SYRAVIO.Comm
{
    public class T9BIT
    {
        private int m_Com;
        /// <summary>
        /// Indexed by byte value; for every value the two tables hold opposite letters.
        /// </summary>
        private byte[] m_ParityAddrTable = new byte[256];
        private byte[] m_ParityDataTable = new byte[256];
        /// <summary>
        /// Public, but read only when SetParity is called, so a change takes effect on the next
        /// parity switch.
        /// </summary>
        public byte m_DataBits = 8;
        public byte m_StopBits = 1;

        public T9BIT(int Com)
        {
            init(Com);
        }

        public T9BIT(int Com, byte nDataBits, byte nStopBits)
        {
            m_DataBits = nDataBits;
            m_StopBits = nStopBits;
            init(Com);
        }

        private void init(int Com)
        {
            m_Com = Com;
            InitTables9Bit();
        }

        //允许参数为0~255
        private bool OddBits(int v)
        {
            int i;
            int nCount = 0;
            byte X;
            byte x = (byte)(v);
            
            // Counts set bits in the low byte of v; for example, 7 has three set bits, so the
            // result is true.
            for (i = 0; i < 8; i++)
            {
                X = (byte)(1 << i);
                if ((x & X) == X)
                {
                    nCount++;
                }
            }
            if ((nCount & 1) == 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Example: 0x03 has two set bits, so the address table gets 'O' and the data table 'E';
        /// 0x01 gets 'E' and 'O'.
        /// </summary>
        private void InitTables9Bit()
        {
            for (int i = 0; i <= 255; i++)
            {
                if (OddBits(i))
                {
                    m_ParityAddrTable[i] = (byte)'E';
                    m_ParityDataTable[i] = (byte)'O';
                }
                else
                {
                    m_ParityAddrTable[i] = (byte)'O';
                    m_ParityDataTable[i] = (byte)'E';
                }
            }
        }

        /// <summary>
        /// Spins until the software and hardware TX buffers are both empty and at least
        /// ComGetCharTime × dwCount / 10000 has elapsed; integer division can make that minimum 0.
        /// </summary>
        private void WaitBufferClear(int dwCount)
        {
            int chtimeout;
            int tsys;
            if (dwCount == 0)
            {
                return;
            }
            chtimeout = SuperCom.ComGetCharTime(m_Com) * dwCount / 10000;
            tsys = SuperCom.ComGetSysTime();
            do
            {
            }
            while ((SuperCom.ComBufCount(m_Com, 1 /* SuperCom.RS_TXD */) > 0)
                || (SuperCom.ComHWBufCount(m_Com, 1 /* SuperCom.RS_TXD */) > 0)
                || (SuperCom.ComGetElapsedTime(tsys) <= chtimeout));
        }
        
        /// <summary>
        /// Adding one to the queued count gives a minimum wait of one character time even when
        /// nothing is queued; returns how long the wait took.
        /// </summary>
        public int WaitTXBuffer()
        {
            int tsys = SuperCom.ComGetSysTime();
            WaitBufferClear(SuperCom.ComBufCount(m_Com, 1 /* SuperCom.RS_TXD */) + 1);
            return SuperCom.ComGetElapsedTime(tsys);
        }
        
        private void SetParity(byte cParity)
        {
            SuperCom.ComSetDataStopParity(m_Com, m_DataBits, m_StopBits, cParity);
        }

        /// <summary>
        /// Returns the number of bytes sent: 0 if dwAmount ≤ 0 or the first byte fails, otherwise a
        /// count that stops at the first failed send; dwAmount must not exceed pBuffer.Length.
        /// </summary>
        public int TXPacket9Bit(byte[] pBuffer, int dwAmount, int OneChTimeOut)
        {
            byte chTemp;
            byte ParityBit1, ParityBit2;
            int nResult = 0;
            if (dwAmount > 0)
            {
                chTemp = pBuffer[0];
                WaitTXBuffer();
                // Only pBuffer[0] uses the address table; every later byte uses the data table.
                ParityBit1 = m_ParityAddrTable[chTemp];
                SetParity(ParityBit1);
                if (SuperCom.RS_TXInTime(m_Com, chTemp, OneChTimeOut) == 1)
                {
                    nResult = 1;
                }
                else
                {
                    return nResult;
                }
                for (int i = 1; i < dwAmount; i++)
                {
                    chTemp = pBuffer[i];
                    WaitTXBuffer();
                    ParityBit2 = m_ParityDataTable[chTemp];
                    // ParityBit1 holds the setting last applied, so the port is reconfigured only
                    // when the letter changes; for example, 0x03 then 0x05 gives 'O' then 'E', so
                    // one switch.
                    if (ParityBit1 != ParityBit2)
                    {
                        SetParity(ParityBit2);
                    }
                    if (SuperCom.RS_TXInTime(m_Com, chTemp, OneChTimeOut) == 0)
                    {
                        break;
                    }
                    nResult++;
                    ParityBit1 = ParityBit2;
                }
            }
            return nResult;
        }
        /************************************************************************
         nPosOfModeByte 是数据帧那一个字符的第9位为M，
                        其余为S，-1为末尾。
         ************************************************************************/
        public int TXPacket9BitCond(byte[] pBuffer, int dwAmount, int OneChTimeOut, int nPosOfModeByte)
        {
            byte chTemp;
            byte ParityBit;
            int i;
            int nResult = 0;
            // Every byte is sent with 'S' except the one at nPosOfModeByte, which gets 'M'; the
            // count returned stops at the first failed send.
            if (dwAmount > 0)
            {
                WaitTXBuffer();
                // Starting from 'E', which is neither 'S' nor 'M', forces a SetParity before the
                // first byte.
                ParityBit = (byte)'E';
                // Example: dwAmount 4 with -1 makes byte 3 the 'M' byte; bytes 0 to 2 share one
                // 'S' setting. A position outside 0 to dwAmount-1 leaves every byte 'S'.
                if (nPosOfModeByte == -1)
                {
                    nPosOfModeByte = dwAmount - 1;
                }
                for (i = 0; i < dwAmount; i++)
                {
                    chTemp = pBuffer[i];
                    if (nPosOfModeByte == i)
                    {
                        WaitTXBuffer();
                        ParityBit = (byte)'M';
                        SetParity(ParityBit);
                    }
                    else if (ParityBit != (byte)'S')
                    {
                        // Runs after the 'M' byte or on the first byte, because after that
                        // ParityBit is already 'S' and no switch or wait is needed.
                        WaitTXBuffer();
                        ParityBit = (byte)'S';
                        SetParity(ParityBit);
                    }
                    if (SuperCom.RS_TXInTime(m_Com, chTemp, OneChTimeOut) == 0)
                    {
                        break;
                    }
                    nResult++;
                }
            }
            return nResult;
        }
        
    }
}
