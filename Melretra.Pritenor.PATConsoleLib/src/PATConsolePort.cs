using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO.Ports;

namespace Melretra.Pritenor.PATConsoleLib
{
    [ProgId("Melretra.Pritenor.PATConsoleLib.PATConsolePort")]
    [Guid("4766D8A2-4E72-430d-B5A8-50DD53B14307")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class PATConsolePort 
    {
        #region member variables 
        public const int DEFAULT_BAUDRATE = 57600;
        public const Parity DEFAULT_PARITY = Parity.None;
        public const int DEFAULT_DATABITS = 8;
        public const StopBits DEFAULT_STOPBITS = StopBits.One;

        private SerialPort m_serialPort = new SerialPort();
        #endregion

        #region constructors
        public PATConsolePort()
        {
            string strPort = FindFirstFTDIComPort();

            if (strPort != string.Empty)
            {
                m_serialPort.PortName = strPort;
            }

            Initialize();
        }

        public PATConsolePort(string strPort)
        {
            m_serialPort.PortName = strPort;

            Initialize();
        }

        private void Initialize()
        {
            m_serialPort.BaudRate = DEFAULT_BAUDRATE;
            m_serialPort.Parity = DEFAULT_PARITY;
            m_serialPort.DataBits = DEFAULT_DATABITS;
            m_serialPort.StopBits = DEFAULT_STOPBITS;
            m_serialPort.ReadTimeout = 500;
            m_serialPort.WriteTimeout = 500;

            Prompt = "root:/>";
        }
        #endregion

        #region Open and Close functions
        public void Open()
        {
            m_serialPort.Open();
        }

        public void Close()
        {
            m_serialPort.Close();
        }
        #endregion

        #region helper properties and methods
        public bool IsOpen
        {
            get { return m_serialPort.IsOpen; }
        }

        public int ReadTimeout
        {
            get { return m_serialPort.ReadTimeout; }
            set { m_serialPort.ReadTimeout = value; }
        }

        public string ComPort
        {
            get { return m_serialPort.PortName; }
            set { m_serialPort.PortName = value; }
        }

        /// <summary>
        /// Looks up the FTDI com port (on PC) that is connected to the Hamburg USB com port (on Hamburg).
        /// The port name is returned as a string (i.e. "COM1")
        /// </summary>
        /// <returns>The port name as a string (i.e. "COM2") or a null string if not found</returns>
        /// <remarks>If there are more than one FTDI com ports enumerated in the registry, it will give you
        /// the first one it finds.
        /// 
        /// It is expected that there is only one FTDI port available on the PC to talk to the Hamburg.
        /// </remarks>
        public string FindFirstFTDIComPort()
        {
            string strPort = string.Empty;

            try
            {
                RegistryKey reg = Registry.LocalMachine;

                RegistryKey ftServiceEnum = reg.OpenSubKey(@"SYSTEM\CurrentControlSet\services\FTSER2K\Enum");
                if (ftServiceEnum != null)
                {
                    string strFTDIDevice = ftServiceEnum.GetValue("0") as string;

                    if (strFTDIDevice != null)
                    {
                        RegistryKey ftDriverEnum = reg.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + strFTDIDevice + @"\Device Parameters");
                        if (ftDriverEnum != null)
                        {
                            strPort = ftDriverEnum.GetValue("PortName") as string ?? string.Empty;
                            ftDriverEnum.Close();
                        }
                    }

                    ftServiceEnum.Close();
                }

            }
            catch (Exception)
            {
                strPort = string.Empty;
            }

            return strPort;
        }

        /// <summary>
        /// Determines if the FTDI Usb port is connected to the PC and displays in the registry
        /// </summary>
        /// <returns>TRUE if the usb port if available for use.</returns>
        public bool IsFTDIAvailable()
        {
            return (FindFirstFTDIComPort().Length > 0);
        }
        #endregion

        #region public methods
        public string Prompt { get; set; }

        public void Flush()
        {
            m_serialPort.ReadExisting();
            m_serialPort.DiscardInBuffer();
            m_serialPort.DiscardOutBuffer();
        }

        /// <summary>
        /// Returns a string of all the data between the command string sent through the serial port
        /// AND the current prompt. The parsing of the return string is done in such a way as to extract
        /// the return of each specific command. 
        /// </summary>
        /// <remarks>
        /// If some issue has caused teh command prompt (x:/>) in the Hamburg to be missing, this may 
        /// cause this function to hang and timeout. Try restarting teh Hamburg with the Reset button or
        /// reset the communications through the tools menu.
        /// </remarks>
        public string SendCommand(string strCommand)
        {
            string strRet = string.Empty;

            if (!IsOpen)
            {
                throw new InvalidOperationException("Port is not open.");
            }

            try
            {
                Flush();

                this.m_serialPort.WriteLine(strCommand);

                int readBufferEchoPeriod = 1; //this is the size of the chars in which we read from the serial port. It will keep us from reading too much past the command prompt
                char[] readBufferEcho = new char[readBufferEchoPeriod];

                DateTime prompt_timeout = DateTime.Now + TimeSpan.FromMilliseconds(ReadTimeout);

                // keep reading till we get the command prompt
                do
                {
                    int numCharsRead = m_serialPort.Read(readBufferEcho, 0, readBufferEchoPeriod);
                    if (numCharsRead == 0)
                    {
                        break;
                    } 
                  
                    strRet += new string(readBufferEcho, 0, numCharsRead);

                    // We are specifically looking of the command prompt in the form of x:/>
                    int idxEndOfResponse = strRet.IndexOf(Prompt);
                    if (idxEndOfResponse >= 0)
                    {
                        // We found the command prompt, so we are done.
                        strRet = strRet.Remove(idxEndOfResponse);
                        break;
                    }

                    if (DateTime.Now > prompt_timeout)
                    {
                        throw new TimeoutException(string.Format("Timed out waiting for prompt {0}", Prompt));
                    }

                } while (true);

                // We want to remove the echo of the command we sent as well as the chars '\r' and '\n', because we could be far past
                // the first char in the command we sent, and actually already run into the chars '\r' and '\n'. '\r' and '\n' indicate
                // that the command prompt has already appeared. Because we try to stop at the command prompt, its possible to run into
                // '\r' and '\n' characters from the previous prompt.
                if (strRet.Length > 0)
                {
                    // First, find out what the first 5 chars of our command are, to make sure there was an echo.
                    int nEchoCheckLen = Math.Min(5, strCommand.Length);
                    string strFirstCharsOfCommand = strCommand.Substring(0, nEchoCheckLen);

                    // Does the command response begin with what we sent? (If not, echo is off.)
                    if (!strRet.StartsWith(strFirstCharsOfCommand))
                    {
                        // No echo? Then we need to find the last char in our command prompt so we know where to start reading the response from
                        int idxResponseStart = strRet.IndexOf(strFirstCharsOfCommand);
                        strRet = strRet.Substring(idxResponseStart);
                    }

                    // Clean out any macro line-feeds.
                    char[] delimiters = { '\r', '\n' };
                    int idx = strRet.IndexOfAny(delimiters, 0, strCommand.Length);
                    while (idx > 0)
                    {
                        strRet = strRet.Remove(idx, 1);
                        idx = strRet.IndexOfAny(delimiters, 0, strCommand.Length);
                    }

                    // Extract out the response from the command.
                    strRet = strRet.Substring(strCommand.Length);

                    // If the next character is a return, remove it
                    if (strRet.Length == 0)
                    {
                        return strRet;
                    }

                    if (strRet[0] == '\r')
                    {
                        strRet = strRet.Substring(1);
                    }

                    // If the next character is a line feed, remove it
                    if (strRet.Length == 0)
                    {
                        return strRet;
                    }
                    if (strRet[0] == '\n')
                    {
                        strRet = strRet.Substring(1);
                    }

                    if (strRet.Length == 0)
                    {
                        return strRet;
                    }       

                    // All done! Now actually return the response.
                }

            }
            catch (TimeoutException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strRet;
        }

        /// <summary>
        /// Same as SendCommand, but it does not block.
        /// </summary>
        public void SendCommandNoWait(string strCommand)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("Port is not open.");
            }

            try
            {
                Flush();

                m_serialPort.WriteLine(strCommand);
            }
            catch (TimeoutException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }           
        }

        public string SendCommandNoParse(string strCommand)
        {
            string strRet = string.Empty;

            if (!IsOpen)
            {
                throw new InvalidOperationException("Port is not open.");
            }
            try
            {
                Flush();

                m_serialPort.WriteLine(strCommand);

                int readBufferEchoPeriod = 1;  // this is the size of the chars in which we read from the serial port. It will keep us from reading too much past the command prompt
                char[] readBufferEcho = new char[readBufferEchoPeriod];

                DateTime prompt_timeout = DateTime.Now + TimeSpan.FromMilliseconds(ReadTimeout);

                // keep reading till we get the command prompt
                do
                {
                    int numCharsRead = m_serialPort.Read(readBufferEcho, 0, readBufferEchoPeriod);
                    if (numCharsRead == 0)
                    {
                        break;
                    }

                    strRet += new string(readBufferEcho, 0, numCharsRead);

                    // We are specifically looking of the command prompt in the form of x:/>
                    int idxEndOfResponse = strRet.IndexOf(Prompt);
                    if (idxEndOfResponse >= 0)
                    {
                        // We found the command prompt, so we are done.
                        break;
                    }

                    if (DateTime.Now > prompt_timeout)
                    {
                        throw new TimeoutException(string.Format("Timed out waiting for prompt {0}", Prompt));
                    }

                } while (true);

            }
            catch (TimeoutException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strRet;
        }


        /// <summary>
        /// This function returns the current prompt and flushes the communication channel.
        /// It assumes that there is no current on-going commands executing on the other end
        /// of this channel. 
        /// </summary>
        /// <returns>string that hopefully contains the current prompt (if everything is in sync)</returns>
        public string ReadCurrentPrompt()
        {
            string strRet = string.Empty;

            if (!IsOpen)
            {
                throw new InvalidOperationException("Port is not open.");
            }

            try
            {
                Flush();

                m_serialPort.Write("\n");
                m_serialPort.ReadLine();

                char[] readBuffer = new char[m_serialPort.ReadBufferSize];
                int numCharsRead = m_serialPort.Read(readBuffer, 0, m_serialPort.ReadBufferSize);
                if (numCharsRead == 0)
                {
                    return strRet;
                }

                strRet = new string(readBuffer, 0, numCharsRead);
            }
            catch (TimeoutException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strRet;
        }           
        #endregion

    }
}
