/*
 * Server end of a named pipe that exchanges PipeData objects as UTF-8 XML in message mode.
 * BeginWaitForConnection waits for a client, and ConnectionProcessing raises Connected on a pool
 * thread. After that, messages can be read or written either blocking or through the Begin
 * methods. BeginRead collects one message's chunks in buffer_, decoder_ and data_string_, then
 * raises UploadStringCompleted. Disconnect releases a client so the same stream can wait for
 * another. Failures return false or are swallowed in callbacks.
 */
using System;
using System.Text;
using System.IO.Pipes;
using System.Xml.Serialization;

namespace DVBLink.Common
{
    /// <summary>
    /// Signature of the UploadStringCompleted handlers on both pipe ends. response is the
    /// deserialized message.
    /// </summary>
    public delegate void PipeHandler(
        object sender,
        PipeData response
        );

    public class PipeServer
    {
        private static readonly int READ_BUFFER_SIZE = 1024;
        /// <summary>
        /// Pass this as max_servers to allow as many instances of a pipe name as system resources
        /// permit.
        /// </summary>
        public static readonly int MAX_ALLOWED_SERVER_INSTANCES = NamedPipeServerStream.MaxAllowedServerInstances;

        public PipeServer(string pipe_name, int max_servers)
        {
            buffer_ = new byte[READ_BUFFER_SIZE];
            decoder_ = System.Text.Encoding.UTF8.GetDecoder();

            // Opened in both directions, in message mode and with asynchronous I/O for the Begin
            // methods. max_servers caps how many instances may share pipe_name, and exceeding it
            // makes this constructor throw.
            pipe_stream_ = new NamedPipeServerStream(pipe_name, PipeDirection.InOut, max_servers, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
        }

        ~PipeServer()
        {
            // The constructor may have thrown before the stream was made.
            if (null != pipe_stream_)
            {
                Close();
            }
        }

        /// <summary>
        /// True only means the wait began. The Connected event reports the actual connection.
        /// </summary>
        public bool BeginWaitForConnection()
        {
            bool success = true;

            try
            {
                pipe_stream_.BeginWaitForConnection(ConnectionProcessing, this);
            }
            catch (System.Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Serializes the object, sends it as one message and flushes it. Returns false when no
        /// client is connected.
        /// </summary>
        public bool Write(PipeData pipe_data)
        {
            bool success = false;

            try
            {
                if (pipe_stream_.IsConnected)
                {
                    string xml_data = DVBLink.Common.Utils.XmlSerialize<PipeData>(pipe_data);

                    byte[] byte_buffer = System.Text.Encoding.UTF8.GetBytes(xml_data);

                    pipe_stream_.Write(byte_buffer, 0, byte_buffer.Length);
                    pipe_stream_.Flush();

                    success = true;
                }
            }
            catch (System.Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// True only means the write started. WriteCompleted swallows any error that occurs when it
        /// finishes.
        /// </summary>
        public bool BeginWrite(PipeData pipe_data)
        {
            bool success = false;

            try
            {
                if (pipe_stream_.IsConnected)
                {
                    string xml_data = DVBLink.Common.Utils.XmlSerialize<PipeData>(pipe_data);

                    byte[] byte_buffer = System.Text.Encoding.UTF8.GetBytes(xml_data);

                    pipe_stream_.BeginWrite(byte_buffer, 0, byte_buffer.Length, WriteCompleted, this);

                    success = true;
                }
            }
            catch (System.Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Reads 1024-byte chunks until the message is complete, then deserializes it. The whole
        /// buffer is decoded each pass, and trailing NULs are trimmed afterwards.
        /// </summary>
        public bool Read(out PipeData pipe_data)
        {
            bool success = false;
            pipe_data = null;

            try
            {
                string xml_data = string.Empty;
                // One decoder for the whole message, so a character split between two chunks
                // is decoded whole.
                Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();

                do
                {
                    byte[] utf8 = new byte[READ_BUFFER_SIZE];

                    pipe_stream_.Read(utf8, 0, utf8.Length);

                    char[] chars = new char[decoder.GetCharCount(utf8, 0, utf8.Length)];
                    decoder.GetChars(utf8, 0, utf8.Length, chars, 0);
                    xml_data += new string(chars);
                }
                while (!pipe_stream_.IsMessageComplete);

                xml_data = xml_data.TrimEnd(new char[] { '\0' });

                pipe_data = DVBLink.Common.Utils.XmlDeserialize<PipeData>(xml_data);

                success = true;
            }
            catch (System.Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Starts reading a message into the shared buffer, and ReadCompleted chains further
        /// chunks. Keep only one pending, since all reads share buffer_ and data_string_.
        /// </summary>
        public bool BeginRead()
        {
            bool success = false;

            try
            {
                if (pipe_stream_.IsConnected)
                {
                    pipe_stream_.BeginRead(buffer_, 0, buffer_.Length, ReadCompleted, this);

                    success = true;
                }
            }
            catch (System.Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// After this, BeginWaitForConnection can accept a new client on the same stream.
        /// </summary>
        public void Disconnect()
        {
            if (pipe_stream_.IsConnected)
            {
                pipe_stream_.Disconnect();
            }
        }

        /// <summary>
        /// Disconnects the client before closing so it sees the pipe end.
        /// </summary>
        public void Close()
        {
            Disconnect();
            pipe_stream_.Close();
        }

        /// <summary>
        /// Errors, such as the stream closing while waiting, are swallowed, and no event is raised.
        /// </summary>
        static void ConnectionProcessing(IAsyncResult ar)
        {
            try
            {
                PipeServer pipe_server = ar.AsyncState as PipeServer;

                if (null != pipe_server)
                {
                    NamedPipeServerStream pipe_server_stream = pipe_server.pipe_stream_;

                    pipe_server_stream.EndWaitForConnection(ar);

                    // Connected is raised only when a client is actually attached after the wait
                    // ends.
                    if (pipe_server_stream.IsConnected)
                    {
                        pipe_server.OnConnected();
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        static void ReadCompleted(IAsyncResult ar)
        {
            try
            {
                PipeServer pipe_server = ar.AsyncState as PipeServer;

                if (null != pipe_server)
                {
                    NamedPipeServerStream pipe_server_stream = pipe_server.pipe_stream_;

                    int bytes_read = pipe_server_stream.EndRead(ar);

                    // The decoder keeps the bytes of a character cut at the end of a chunk for the
                    // next chunk, and is flushed at the end of the message.
                    // Only bytes_read bytes are decoded here, so no NUL trimming is needed, unlike
                    // Read. data_string_ starts as null, and appending to null behaves as
                    // appending to an empty string.
                    char[] chars = new char[pipe_server.decoder_.GetCharCount(pipe_server.buffer_, 0, bytes_read, pipe_server_stream.IsMessageComplete)];
                    pipe_server.decoder_.GetChars(pipe_server.buffer_, 0, bytes_read, chars, 0, pipe_server_stream.IsMessageComplete);
                    pipe_server.data_string_ += new string(chars);

                    // data_string_ is cleared before deserializing. A malformed message is
                    // therefore dropped without an event or a further read.
                    if (pipe_server_stream.IsMessageComplete)
                    {
                        string data_string = pipe_server.data_string_;
                        pipe_server.data_string_ = string.Empty;
                        pipe_server.OnUploadStringCompleted(Utils.XmlDeserialize<PipeData>(data_string));
                    }
                    else
                    {
                        // Reads the next chunk of the same message, reusing the same buffer.
                        pipe_server_stream.BeginRead(pipe_server.buffer_, 0, pipe_server.buffer_.Length, ReadCompleted, pipe_server);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        static void WriteCompleted(IAsyncResult ar)
        {
            try
            {
                PipeServer pipe_server = ar.AsyncState as PipeServer;

                if (null != pipe_server)
                {
                    NamedPipeServerStream pipe_server_stream = pipe_server.pipe_stream_;
                    
                    pipe_server_stream.EndWrite(ar);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the pool thread that completed the wait.
        /// </summary>
        private void OnConnected()
        {
            if (null != Connected)
            {
                Connected(this, new EventArgs());
            }
        }

        /// <summary>
        /// Runs on the pool thread that finished the read.
        /// </summary>
        private void OnUploadStringCompleted(PipeData response)
        {
            if (null != UploadStringCompleted)
            {
                UploadStringCompleted(this, response);
            }
        }
        
        private NamedPipeServerStream pipe_stream_;
        private byte[] buffer_;
        private Decoder decoder_;
        private string data_string_;
        public event EventHandler<EventArgs> Connected;
        public event PipeHandler UploadStringCompleted;
    }
}
