/*
 * Client end of a named pipe that exchanges PipeData objects as UTF-8 XML, one pipe message per
 * object. Connect must succeed first, and it switches the stream to message mode so a read can
 * tell where each message ends. Write and Read block. BeginWrite and BeginRead start operations
 * whose callbacks run on another thread. BeginRead collects the chunks of one message in buffer_,
 * decoder_ and data_string_, then raises UploadStringCompleted with the deserialized object.
 * Methods report failure by returning false, and callback errors are swallowed.
 */
using System;
using System.Text;
using System.IO.Pipes;
using System.Xml.Serialization;

namespace DVBLink.Common
{
    public class PipeClient
    {
        /// <summary>
        /// Chunk size for each read; a longer message arrives over several reads.
        /// </summary>
        private static readonly int READ_BUFFER_SIZE = 1024;

        public PipeClient(string pipe_name)
        {
            buffer_ = new byte[READ_BUFFER_SIZE];
            decoder_ = System.Text.Encoding.UTF8.GetDecoder();

            // This constructor targets a pipe on the local machine with read and write access.
            // Nothing connects until Connect is called.
            pipe_stream_ = new NamedPipeClientStream(pipe_name);
        }

        ~PipeClient()
        {
            Close();
        }

        /// <summary>
        /// connect_timeout is in milliseconds. A timeout or any other error returns false.
        /// </summary>
        public bool Connect(int connect_timeout)
        {
            bool success = true;

            try
            {
                pipe_stream_.Connect(connect_timeout);
                // Read mode can only be set on a connected stream, so this must follow Connect.
                pipe_stream_.ReadMode = PipeTransmissionMode.Message;
            }
            catch (System.Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Serializes the object, sends it as one message and flushes it. Returns false when not
        /// connected.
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
        /// True only means the write started. Errors that occur when it completes are swallowed in
        /// WriteCompleted.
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
        /// Reads 1024-byte chunks until the stream reports the message complete, then deserializes
        /// the joined text. Each pass decodes the whole buffer, not only the bytes read.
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

                // Removes the NUL characters decoded from the zero-filled unused tail of the last
                // buffer.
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
        /// Starts reading the first chunk of a message into the shared buffer, and ReadCompleted
        /// chains the rest. Keep only one such read pending, because all of them share buffer_ and
        /// data_string_.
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

        public void Close()
        {
            pipe_stream_.Close();
        }

        static void ReadCompleted(IAsyncResult ar)
        {
            try
            {
                PipeClient pipe_client = ar.AsyncState as PipeClient;

                if (null != pipe_client)
                {
                    NamedPipeClientStream pipe_client_stream = pipe_client.pipe_stream_;

                    int bytes_read = pipe_client_stream.EndRead(ar);

                    // The decoder keeps the bytes of a character cut at the end of a chunk for the
                    // next chunk, and is flushed at the end of the message.
                    // data_string_ starts as null, and appending to null behaves as appending to
                    // an empty string.
                    char[] chars = new char[pipe_client.decoder_.GetCharCount(pipe_client.buffer_, 0, bytes_read, pipe_client_stream.IsMessageComplete)];
                    pipe_client.decoder_.GetChars(pipe_client.buffer_, 0, bytes_read, chars, 0, pipe_client_stream.IsMessageComplete);
                    pipe_client.data_string_ += new string(chars);

                    // data_string_ is cleared before deserializing. A malformed message therefore
                    // raises no event, and no further read is started.
                    if (pipe_client_stream.IsMessageComplete)
                    {
                        string data_string = pipe_client.data_string_;
                        pipe_client.data_string_ = string.Empty;
                        pipe_client.OnUploadStringCompleted(Utils.XmlDeserialize<PipeData>(data_string));
                    }
                    else
                    {
                        // Reads the next chunk of the same message into the same buffer.
                        pipe_client_stream.BeginRead(pipe_client.buffer_, 0, pipe_client.buffer_.Length, ReadCompleted, pipe_client);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Completes a write begun by BeginWrite; any failure is ignored.
        /// </summary>
        static void WriteCompleted(IAsyncResult ar)
        {
            try
            {
                PipeClient pipe_client = ar.AsyncState as PipeClient;

                if (null != pipe_client)
                {
                    NamedPipeClientStream pipe_client_stream = pipe_client.pipe_stream_;

                    pipe_client_stream.EndWrite(ar);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the thread that finished the read, not the thread that called BeginRead.
        /// </summary>
        private void OnUploadStringCompleted(PipeData response)
        {
            if (null != UploadStringCompleted)
            {
                UploadStringCompleted(this, response);
            }
        }
        
        private NamedPipeClientStream pipe_stream_;
        private byte[] buffer_;
        private Decoder decoder_;
        private string data_string_;
        public event PipeHandler UploadStringCompleted;
    }
}
