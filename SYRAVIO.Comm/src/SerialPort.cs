using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Wrapper with a familiar serial port surface over TSCom.
    /// </summary>
    public class SerialPort
    { 
        /// <summary>
        /// SuperCom  sinifini kullanir
        /// </summary>
        TSCom SCom;

        string m_NewLine = "\r";

        int m_ReadTimeOut = 100;
        int m_WriteTimeOut = 100;

        void init(string portName, object frm)
        {
            // Takes the trailing digits of the name as a one-based port number: "COM3" gives 2.
            // With no digits the port index stays 0.
            int iComNo = 0; //0...CommCount -1
            string sPortNo = "";
            int i = portName.Length;
            while (i > 0)
            {
                i--;
                if (Char.IsDigit(portName[i]))
                    sPortNo = portName[i] + sPortNo;
                else
                   break;                
            }
            if (sPortNo.Length > 0)
                iComNo = Convert.ToInt32(sPortNo) - 1;

            if (frm == null)
               SCom = new TSCom(iComNo, System.IntPtr.Zero);
            else        
               SCom = new TSCom(iComNo, (System.Windows.Forms.Form)frm);
        }
        
        //ctor
        public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            init(portName,null);

            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;            
        }

        public SerialPort(string portName, int baudRate, Parity parity, int dataBits)
        {
            init(portName, null);

            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;          
        }

        public SerialPort(string portName, int baudRate, Parity parity)
        {
            init(portName, null);

            BaudRate = baudRate;
            Parity = parity;          
        }

        public SerialPort(string portName, int baudRate)
        {
            init(portName, null);

            BaudRate = baudRate;                      
        }

        public SerialPort(string portName)
        {
            init(portName, null);
        }

        public SerialPort()
        {
            init("COM1", null);
        }

        //ctor
        public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, object frm1)
        {
            init(portName, frm1);

            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
        }

        public SerialPort(string portName, int baudRate, Parity parity, int dataBits, object frm1)
        {
            init(portName, frm1);

            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
        }

        public SerialPort(string portName, int baudRate, Parity parity, object frm1)
        {
            init(portName, frm1);

            BaudRate = baudRate;
            Parity = parity;
        }

        public SerialPort(string portName, int baudRate, object frm1)
        {
            init(portName, frm1);

            BaudRate = baudRate;
        }

        public SerialPort(string portName, object frm1)
        {
            init(portName, frm1);
        }

        public SerialPort( object frm1)
        {
            init("COM1", frm1);
        }

        /// <summary>
        /// Opens a new serial port connection.
        /// </summary>
        public void Open()
        {
           SCom.PortOpen = true;
        }

        public void Close()
        {
            SCom.PortOpen = false;
        }

        /// <summary>
        /// Discards data from the serial driver's receive buffer.
        /// </summary>
        public void DiscardInBuffer()
        {
         SCom.InBufferCount = 0;
        }

        /// <summary>
        ///    Discards data from the serial driver's transmit buffer. 
        /// </summary>  
        public void DiscardOutBuffer()
        {
            SCom.OutBufferCount = 0;
        }

        /// <summary>
        /// Reads a number of bytes from the SerialPort input buffer and writes those bytes into a byte array at the specified offset. 
        /// </summary>        
        /// <param name="buffer">The byte array to write the input to.</param>
        /// <param name="offset">The offset in the buffer array to begin writing.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        /// <exception cref="System.ArgumentNullException">buffer is null.</exception>
        /// <exception cref="System.InvalidOperationException">The port is not open.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">offset or count is invalid.</exception>
        /// <exception cref="System.TimeoutException">No bytes were available to read.</exception>        
        public int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }
            if (!SCom.PortOpen)
            {
                throw new InvalidOperationException();
            }
            // Checked in this order: null buffer, closed port, then range.
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
            {
               throw new ArgumentOutOfRangeException();
            }
            if (offset + count > buffer.Length)
            {
                throw new ArgumentException();
            }
            // Zero bytes within the read timeout is reported as a timeout, never as a zero return.
            int i = SuperCom.ReadBuffer(SCom.CommId, buffer, offset, m_ReadTimeOut, count);
            if (i == 0)
                throw new TimeoutException();
            return i;          
        }

        /// <summary>
        /// Synchronously reads one byte from the input buffer.
        /// </summary>
        public int ReadByte()
        {
            if (!SCom.PortOpen)
                throw new InvalidOperationException();
            byte bread = 0;
            // A return of 1 means one byte arrived within the timeout.
            if (SuperCom.RS_RXInTime(SCom.CommId, ref bread, m_ReadTimeOut) == 1)
                return bread;
            else
                throw new TimeoutException();
        }

        /// <summary>
        /// Synchronously reads one character from the input buffer.
        /// </summary>
        public char ReadChar()
        {
            return (char)ReadByte();
        }

        /// <summary>
        /// Reads up to the given value and returns the text read without it.
        /// </summary>
        public string ReadTo(string value)
        {
           string sRead = "";
           // Reads one character at a time until the text contains value; a timeout on any
           // character throws and drops what was read.
           do
           {
               char cRead = ReadChar();
               sRead += cRead;

           } while (sRead.Contains(value)==false);

           // Removes every occurrence of value, not only the trailing one.
           return sRead.Replace(value, "");
        }

        public string ReadLine()
        {
            return ReadTo(m_NewLine);
        }

        /// <summary>
        /// Writes a specified number of bytes to the serial port using data from a buffer.
        /// </summary>
        /// <param name="buffer">The byte array that contains the data to write to the port.</param>
        /// <param name="offset">The zero-based byte offset in the buffer parameter at which to begin copying bytes to the port.</param>
        /// <param name="count">The number of bytes to write. </param>
        /// <exception cref="System.ArgumentNullException">buffer is null.</exception>
        /// <exception cref="System.InvalidOperationException">The port is not open.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">offset or count is invalid.</exception>
        /// <exception cref="System.TimeoutException">Not all bytes were written in time.</exception>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }
            if (!SCom.PortOpen)
            {
                throw new InvalidOperationException();
            }
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (offset + count > buffer.Length)
            {
                throw new ArgumentException();
            }
            
            int n = SuperCom.WriteBuffer(SCom.CommId, buffer, offset, m_WriteTimeOut, count);
            // A partial write counts as a timeout; bytes already sent are not undone.
            if (n < count)
                throw new TimeoutException();
        }

        /// <summary>
        /// Writes the specified string to the serial port.
        /// </summary>
        /// <param name="text">The string to write to the serial port. </param>
        public void Write(string text)
        {
            byte[] buffer = SuperCom.StringToByteArray(text);
            Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes the characters followed by the value of the NewLine property.
        /// </summary>
        /// <param name="text">The string to write to the serial port. </param>
        public void WriteLine(string text)
        {
            Write(text + m_NewLine);
        }

        /// <summary>
        /// Gets or sets the value that marks the end of a line for ReadLine and WriteLine.
        /// DEFAULT = "\r"
        /// </summary>
        public string NewLine
        {
            get { return m_NewLine; }
            set { m_NewLine = value; }
        }

        /// <summary>
        /// Gets whether the port is open, see <see cref="SerialPort.Open()"/>
        /// </summary>
        public bool IsOpen
        {
            get { return SCom.PortOpen; }
        }

        /// <summary>
        /// byte type, does not allow negative values.
        /// </summary>
        public int DataBits
        {
            get { return SCom.DataBits; }
            // Cast to byte: values above 255 wrap, e.g. 264 becomes 8.
            set { SCom.DataBits = (byte)value; }
        }

        public Parity Parity
        {
            get { return SCom.Parity; }
            set { SCom.Parity = value; }
        }

        public int BaudRate
        {
            get { return SCom.BaudRate; }
            set { SCom.BaudRate = value; }
        }

        public StopBits StopBits
        { 
          get { return SCom.StopBits; }
          set { SCom.StopBits = value; }
        }

        /// <summary>
        /// Holding a break is usually used to gain the attention of a remote device 
        /// or to initialize a remote device.
        /// </summary>
        public bool BreakState
        {
            get { return SCom.Break; }
            set { SCom.Break = value; }
        }

        /// <summary>
        /// Gets the number of bytes of data in the receive buffer of the serial port. 
        /// </summary>
        public int BytesToRead
        {
           get { return SCom.InBufferCount; }
        }

        /// <summary>
        ///  Gets the number of bytes of data in the transmit buffer.
        /// </summary>
        public int BytesToWrite
        {
            get { return SCom.OutBufferCount; }
        }

        /// <summary>
        /// Gets the state of the Carrier Detect (CD) signal. 
        ///</summary>
        public bool CDHolding
        {
          get { return SCom.CDHolding; }
        }

        /// <summary>
        /// Gets the state of the Data Set Ready (DSR) signal.
        /// </summary>
        public bool DsrHolding
        {
            get { return SCom.DSRHolding; }
        }

        
        /// <summary>
        /// Not supported; always false, setting it has no effect.
        /// </summary>
        public bool DiscardNull
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets a value that enables the Data Terminal Ready (DTR) signal during serial communication.
        /// </summary>
        public bool DtrEnable
        {
            get
            {
                return SuperCom.ToBool(SuperCom.ComStateDTR(SCom.CommId));
            }
            set
            {
                if (value == true)
                   SuperCom.ComDTROn(SCom.CommId);
                else
                   SuperCom.ComDTROff(SCom.CommId);
            }
        }

        /// <summary>
        /// Gets or sets a value that enables the Request to Send (RTS) signal, like <see cref="DtrEnable"/>.
        /// </summary>
        public bool RtsEnable
        {
            get
            {
                return SuperCom.ToBool(SuperCom.ComStateRTS(SCom.CommId));
            }
            set
            {
                if (value == true)
                    SuperCom.ComRTSOn(SCom.CommId);
                else
                    SuperCom.ComRTSOff(SCom.CommId);
            }
        }

        /// <summary>
        /// Gets or sets the handshaking protocol for serial port transmission of data using a value from Handshake.
        /// </summary>
        public Handshake Handshake
        {
            get
            {
                return (Handshake)SCom.Handshaking;
            }
            set
            {
                // Handshake values are cast straight across, so the numbers must match the
                // Handshaking enum.
                SCom.Handshaking = (Handshaking)value;
            }
        }

        /// <summary>
        /// Gets or sets the input buffer count, the same value as <see cref="BytesToRead"/>.
        /// </summary>
        public int ReadBufferSize
        {
            // Sets the buffer count, not a capacity; setting 0 discards received data like
            // DiscardInBuffer.
            get { return SCom.InBufferCount; }
            set { SCom.InBufferCount = value; }
        }

        /// <summary>
        /// Gets or sets the output buffer count, the same value as <see cref="BytesToWrite"/>.
        /// </summary>
        public int WriteBufferSize
        {
            get { return SCom.OutBufferCount; }
            set { SCom.OutBufferCount = value; }
        }

        /// <summary>
        /// Read timeout in milliseconds.
        /// </summary>
        public int ReadTimeout
        {
            get { return m_ReadTimeOut; }
            set { m_ReadTimeOut = value; }
        }

        /// <summary>
        /// Write timeout in milliseconds.
        /// </summary>
        public int WriteTimeout
        {
            get { return m_WriteTimeOut; }
            set { m_WriteTimeOut = value; }
        }

        /// <summary>
        /// Gets the names of the serial ports present on the current computer.
        /// </summary>
        /// <returns>An array of strings that describe the serial ports on the current computer.</returns>
        public string[] GetPortNames()
        {
            string[] theSerialPortNames = new string[0];
            // Checks port indices 0 to 254 and names them one-based, e.g. index 0 gives "COM1".
            for (int i = 0; i < 255; i++)
            { 
              if (SuperCom.ComPortPresent(i) == 1)
              {
                  Array.Resize(ref theSerialPortNames, (theSerialPortNames.Length + 1));
                  theSerialPortNames[theSerialPortNames.Length - 1] = "COM" + (i + 1);
              }
            }
            return theSerialPortNames;
        }

        /// <summary>
        /// Number of received bytes that triggers a data event.
        /// </summary>
        public int ReceivedBytesThreshold
        {
            get
            {
                return SCom.RThreshold;
            }
            set
            {
                SCom.RThreshold = value;
            }
        }
    }
}
