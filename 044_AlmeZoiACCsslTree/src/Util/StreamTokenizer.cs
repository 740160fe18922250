/*
 * Splits a byte stream into records separated by any delimiter byte, by default line feed and
 * carriage return. Delimiters before each record are skipped, so empty lines yield nothing. Each
 * record comes back as a TokenStream reading a MemoryStream that the tokenizer fills and hands
 * over, and disposing the TokenStream returns that buffer for reuse. Records carry input offsets,
 * so a later NextStream can seek back to a recorded offset on a seekable Input.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlmeZo.iAC.CsslTree.Util
{
    public class StreamTokenizer :IDisposable
    {
        private static readonly byte[] DefaultDelimiters = new byte[] {0x0A, 0x0D};

        public class TokenStream : Stream
        {
            private readonly StreamTokenizer _tokenizer;
            private MemoryStream _input;

            public override bool CanRead { get; } = true;
            public override bool CanSeek { get; } = true;
            public override bool CanWrite { get; }
            public override long Length => _input.Length;
            /// <summary>
            /// Offset where scanning for this record began, leading delimiters included, and offset
            /// of the delimiter that ended it, or of the end of input.
            /// </summary>
            public long InputStartPosition { get; }
            public long InputPosition { get; }

            public override long Position
            {
                get { return _input.Position; }
                set { _input.Position = value; }
            }

            /// <summary>
            /// Truncates the handed-over buffer to the bytes written and rewinds it, so reading
            /// starts at the record's first byte.
            /// </summary>
            internal TokenStream(StreamTokenizer tokenizer, long startPosition, long currentPosition)
            {
                if (tokenizer == null) throw new ArgumentNullException(nameof(tokenizer));
                _tokenizer = tokenizer;

                if (tokenizer._streamBuffer == null) throw new ArgumentNullException(nameof(tokenizer.
                    _streamBuffer));
                _input = tokenizer._streamBuffer;
                _input.SetLength(_input.Position);
                _input.Position = 0;

                InputStartPosition = startPosition;
                InputPosition = currentPosition;
            }

            /// <summary>
            /// Returns the MemoryStream to the tokenizer for the next NextStream; Read returns 0
            /// afterwards.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (_input != null)
                {
                    _tokenizer._streamBuffer = _input;
                    _input = null;
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return _input?.Read(buffer, offset, count) ?? 0;
            }

            public override void Flush() => throw new NotSupportedException();

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// _buffer holds one chunk read from Input. Bytes from _bufferPosition up to _bufferLength
        /// are read but not yet scanned, and _bytesRead counts every byte read so far.
        /// </summary>
        private readonly byte[] _buffer = new byte[8192];
        private volatile MemoryStream _streamBuffer;
        private int _bufferPosition;
        private int _bufferLength;
        private long _bytesRead;


        public Stream Input { get; }
        public Action OnDispose { get; set; }

        public StreamTokenizer(Stream input, byte[] delimiters = null)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            Input = input;
            foreach (var delimiter in delimiters ?? DefaultDelimiters)
            {
                _delmiterByte[delimiter] = true;
            }
        }

        public void Dispose()
        {
            OnDispose?.Invoke();
            Input.Dispose();
        }

        private bool BufferHasRemaining => _bufferPosition < _bufferLength;

        /// <summary>
        /// Reads a new chunk only once the current one is used up, and returns false when Input
        /// yields no bytes.
        /// </summary>
        bool FillBuffer()
        {
            if (!BufferHasRemaining)
            {
                _bufferLength = Input.Read(_buffer, 0, _buffer.Length);
                _bytesRead += _bufferLength;
                _bufferPosition = 0;
            }
            return _bufferLength > 0;
        }

        /// <summary>
        /// Indexed by byte value; true marks a delimiter.
        /// </summary>
        private readonly bool[] _delmiterByte = new bool[0x100];

        /// <summary>
        /// Lazy. Each record's InputPosition becomes the next start, so if Input is moved between
        /// yields a seek undoes it. Iteration stops at the first null.
        /// </summary>
        public IEnumerable<TokenStream> RemainingStreamsFrom(long startPosition = -1)
        {
            TokenStream stream;
            while ((stream = NextStream(startPosition)) != null)
            {
                startPosition = stream.InputPosition;
                yield return stream;
            }
        }

        /// <summary>
        /// Input offset of the next unconsumed byte: the stream position (or the bytes read so far
        /// when Input cannot seek) minus the bytes read ahead
        /// but not yet scanned. For example, with position 8192, length 8192 and buffer position
        /// 100 this gives 100.
        /// </summary>
        private long CurrentStartPosition =>
            (Input.CanSeek ? Input.Position : _bytesRead) - (_bufferLength - _bufferPosition);

        public TokenStream NextStream(long startPosition = -1)
        {
            // Locking Input serializes callers that share this tokenizer's buffers and position.
            lock (Input)
            {
                var streamStartPosition = CurrentStartPosition;
                // A requested offset other than the current one seeks Input and drops the buffered
                // bytes. Setting Position on a non-seekable stream throws NotSupportedException.
                if (startPosition > -1 && streamStartPosition != startPosition)
                {
                    Input.Position = startPosition;
                    _bufferPosition = _bufferLength = 0;
                }
                else
                {
                    startPosition = streamStartPosition;
                }

                _streamBuffer = _streamBuffer ?? new MemoryStream();
                _streamBuffer.Position = 0;
                _streamBuffer.SetLength(0);
                // leading stays true until the first non-delimiter byte, so delimiters before that
                // byte are skipped instead of ending the record.
                var leading = true;
                var delimiterReached = false;

                while (!delimiterReached)
                {
                    if (!BufferHasRemaining && !FillBuffer())
                    {
                        break;
                    }
                    // Marks the start of the content in this chunk that has not been copied yet. A
                    // record that spans chunks is copied piece by piece across refills.
                    var justWrittenPosition = _bufferPosition;
                    for (;_bufferPosition < _bufferLength; _bufferPosition++)
                    {
                        if (_delmiterByte[_buffer[_bufferPosition]])
                        {
                            if (leading)
                            {
                                justWrittenPosition = _bufferPosition + 1;
                                continue;
                            }
                            // Breaking without incrementing leaves _bufferPosition on the
                            // delimiter, which the next call skips as leading. For "\r\nab\ncd"
                            // from a seekable stream, the records are "ab" (offsets 0 to 4) and
                            // "cd" (4 to 7).
                            delimiterReached = true;
                            break;
                        }
                        leading = false;
                    }

                    if (justWrittenPosition < _bufferPosition)
                    {
                        _streamBuffer.Write(_buffer, justWrittenPosition, _bufferPosition - justWrittenPosition);
                    }
                }

                try
                {
                    // Nothing written means only delimiters or the end of input remained, so null
                    // signals the end. The finally still drops the buffer, so the next call
                    // allocates a new one.
                    return _streamBuffer.Position == 0
                        ? null
                        : new TokenStream(this, startPosition, CurrentStartPosition);
                }
                finally
                {
                    _streamBuffer = null; // hand over ownership of _streamBuffer to the most recently created TokenStream
                }
            }
        }
    }
}
