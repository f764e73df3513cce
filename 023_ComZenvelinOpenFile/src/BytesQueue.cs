/*
 * Keeps a fixed ring of Bytes items, all built over one FileStream and Encoding, and treats a run
 * of them starting at _head as the current window. ReadBytes picks the window's first slot and
 * length, stamps consecutive ReadBgnSeek values onto its items, and cuts the window at the first
 * item whose Length is below 1. CopyToString then walks the window from _head in order, passes one
 * decoder to every item's GetText, and joins the results.
 */
using Mozilla.UniversalCharacterDetection;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Com.Zenvelin.OpenFile
{
    internal class BytesQueue : IDisposable
    {
        private readonly Bytes[] _array;
        private int _head;       // 出队的队头.第一个元素的索引
        private int _tail;       // 入队的队尾.下一个入队元素的索引
        private int _size;       // 队中实际元素的个数
        private int _version;

        public Bytes this[int n]
        {
            get
            {
                // Logical position n maps to a slot counted from _head with wrap-around; with 20
                // slots and _head 15, n 7 gives slot 2.
                int iArrayIndex = (_head + n) % _arrayLength;
                return (_array[iArrayIndex]);
            }
            set
            {
                int iArrayIndex = (_head + n) % _arrayLength;
                (_array[iArrayIndex]) = value;
            }
        }

        public int Count => _size;

        public BytesQueue()
        {
            _head = 0;
            _tail = 0;
            _size = 0;
            // A queue built this way has no slots and length 0, so ReadBytes returns at once.
            _arrayLength = 0;
        }

        private readonly int _arrayLength;

        private readonly Encoding _encoding;

        public BytesQueue(int capacity, FileStream readStream,Encoding encoding) : this()
        {
            _array = new Bytes[capacity];
            _arrayLength = capacity;
            _encoding = encoding;
            for (int i = 0; i < capacity; i++) _array[i] = new Bytes(readStream, encoding);
        }

        /// <summary>
        /// 将队列中的数据输出
        /// </summary>
        /// <returns></returns>
        public string CopyToString()
        {
            // An empty window throws rather than returning an empty string.
            if (this.Count == 0) throw new ArgumentNullException($"{nameof(BytesQueue)} Count");
            var stringBuilder = new StringBuilder();
            var decoder = _encoding.GetDecoder();
            for (int i = 0; i < _size; i++)
            {
                var indexR = i + _head;
                var indexW = indexR % _arrayLength;
                stringBuilder.Append((_array[indexW]).GetText(decoder));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 读取字节
        /// </summary>
        /// <param name="bgnSeek"></param>
        /// <param name="size"></param>
        public void ReadBytes(long bgnSeek = 0, int size = -1)
        {
            if (this._arrayLength < 1) return;
            if (size > 0)
            {
                _size = size;
            }
            else
            {
                _size = _arrayLength;
            }
            long queueHeadReadBgnSeek = _array[_head].ReadBgnSeek;
            // The slot just before _tail holds the last item; with _tail 0 and 20 slots, that is
            // slot 19.
            long queueTailReadBgnSeek = _array[(_tail - 1 + _arrayLength) % _arrayLength].ReadBgnSeek;
            if (bgnSeek > queueTailReadBgnSeek || bgnSeek < queueHeadReadBgnSeek - _arrayLength)
            {
                _head = 0;
                _tail = (_head + _size) % _arrayLength;
            }
            else
            {
                // Moves _head by the gap between the new start and the old head's ReadBgnSeek;
                // with 20 slots, _head 0, a head ReadBgnSeek of 10 and bgnSeek 13, _head becomes
                // 3.
                _head = (int)(_head + bgnSeek - queueHeadReadBgnSeek + _arrayLength) % _arrayLength;
                _tail = (_head + _size) % _arrayLength;
            }

            for (int i = 0; i < _size; i++)
            {
                int indexW = (_head + i) % _arrayLength;
                _array[indexW].ReadBgnSeek = bgnSeek;
                if (_array[indexW].Length < 1)
                {
                    // The item whose Length is below 1 stays in the window as its last element.
                    _size = i + 1;
                    _tail = (_head + _size) % _arrayLength;
                    break;
                }
                bgnSeek += 1;
            }
        }

        public void Dispose()
        {
        }
    }
}
