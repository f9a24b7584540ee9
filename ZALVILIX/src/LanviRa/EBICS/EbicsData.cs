/*
 * A byte buffer that can grow, along with a text encoding (ASCII by default) and the local time it
 * last changed. It can be built from bytes, text or an XML document. Each append copies everything
 * into a new array. GetSegment cuts out one segment, numbered from 1, when the data is split into
 * pieces of a fixed size.
 */
using System;
using System.Text;
using System.Xml;

namespace LanviRa.EBICS
{
    public class EbicsData
    {
        byte[] _data;
        /// <summary>
        /// Used by AddString, GetString and the string constructor; only the string constructor can
        /// replace it, and the XmlDocument constructor always uses UTF-8 instead.
        /// </summary>
        Encoding _encoding = Encoding.ASCII;

        public EbicsData()
        {
            _data = new byte[0];
            UpdateDate();
        }

        public EbicsData(int length)
        {
            if (length < 0)
                throw new ArgumentException("Length can be less than zero");
            _data = new byte[length];
            UpdateDate();
        }

        public EbicsData(byte[] data)
        {
            if (data == null)
                throw new ArgumentException("Data should not be null");
            // The caller's array is stored as it is, so later changes the caller makes to it show
            // up here.
            _data = data;
            UpdateDate();
        }

        public EbicsData(string dataString, Encoding encoding = null, bool removeWhiteSpaces = true)
        {
            if (encoding != null)
                _encoding = encoding;

            if (dataString == null)
                throw new ArgumentException("Data string should not be null");


            // Only CR and LF characters are removed before encoding; for example "AB\r\nCD"
            // becomes "ABCD", while spaces and tabs stay.
            dataString = System.Text.RegularExpressions.Regex.Replace(dataString, "[\n\r]", m => string.Empty);

            _data = _encoding.GetBytes(dataString);
            UpdateDate();
        }

        public EbicsData(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                throw new ArgumentException("Xml document should not be null");

            Data = Encoding.UTF8.GetBytes(xmlDocument.OuterXml);
            UpdateDate();
        }
       
        public byte[] Data
        {
            get { return _data; }
            set
            {
                if (value == null)
                    throw new ArgumentException("Data should not be null");
                _data = value;
                UpdateDate();
            }
        }

        public DateTime LastUpdate { get; private set; }

        public int Length
        {
            get
            {
                return _data.Length;
            }
        }

        public void AddString(string inputString)
        {
            AddBytes(_encoding.GetBytes(inputString));
        }

        public void AddBytes(byte[] inputBytes)
        {
            // Combine makes a new array of the combined length on every call, so each append
            // copies all the bytes held so far.
            _data = Combine(_data, inputBytes);
            UpdateDate();
        }

        /// <summary>
        /// With count -1 the whole buffer is decoded and index is ignored; otherwise exactly count
        /// bytes starting at index are decoded.
        /// </summary>
        public string GetString(int index=0,int count=-1)
        {
            if (count == -1)
                return _encoding.GetString(_data);
            else return _encoding.GetString(_data, index, count);
        }

        /// <summary>
        /// Appends length copies of one byte; for example (0x00, 4) adds four zero bytes to the
        /// end.
        /// </summary>
        public void FillBytes(byte inputBytes, int length)
        {
            byte[] newData = new byte[length];
            for (int i = 0; i < length; i++)
                newData[i] = inputBytes;

            AddBytes(newData);
        }

        public string GetBase64String()
        {
            return Convert.ToBase64String(_data);
        }

        // Combine two arrays in new one array
        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] result = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, result, 0, first.Length);
            Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
            return result;
        }

        /// <summary>
        /// segmentNumber starts at 1, and the copy begins at (segmentNumber - 1) * segmentSize. For
        /// example, 250 bytes with a size of 100: segment 3 gives 3 * 100 = 300, which is more than
        /// 250, so it holds 250 - 200 = 50 bytes starting at offset 200. Data shorter than
        /// segmentSize is returned whole as a single segment.
        /// </summary>
        public EbicsData GetSegment(int segmentNumber, int segmentSize)
        {

            int fullSegments = EbicsOrder.GetSegmentCount(Data.Length, segmentSize);
            //For last segment, segment size can be less
            int actualSegmentSize;
            if (Data.Length < segmentSize)
                actualSegmentSize = Data.Length;
            else if ((segmentNumber * segmentSize) > Data.Length)
                actualSegmentSize = Math.Abs(Data.Length - (segmentNumber - 1) * segmentSize);
            else actualSegmentSize = segmentSize;

            byte[] segment = new byte[actualSegmentSize];
            Buffer.BlockCopy(Data, (segmentNumber - 1) * segmentSize, segment, 0, actualSegmentSize);

            return new EbicsData(segment);
        }

        public override string ToString()
        {
            return GetString(0,-1);
        }

        private void UpdateDate()
        {
            // Local time, updated by every constructor and every change to the data.
            this.LastUpdate = DateTime.Now;
        }

    }
}
