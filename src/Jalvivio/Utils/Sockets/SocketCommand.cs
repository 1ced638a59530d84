/*
 * A command whose typed parameters are written into a growing byte buffer, with a separator added
 * before each value, and read back by position. The AddParameter overloads first reserve room in
 * ByteParams, growing it in 512-byte steps. They then append a separator and the encoded value
 * through ByteArray and advance ByteParamsLogicalLength. Reading decodes the buffer into Indexes,
 * which holds one more offset than there are parameters, so parameter i lies between Indexes[i] +
 * 1 and Indexes[i + 1]. Reference counting sends the object back to ServerCommandPool when the
 * last reference is released.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Jalvivio.Utils.Sockets
{
    internal class SocketCommand : ISocketCommand
    {
        #region
        protected const int ByteParamsCapacity = 512;
        protected const int IndexesCapacity = 128;
        private const char Delimiter = (char)2;

        /// <summary>
        /// Shared by every SocketCommand; each constructor increments it and keeps the new value as
        /// _instance, so the first command created gets 1.
        /// </summary>
        private static int _instanceCounter;
        private int _refCounter;
        private readonly int _instance;
        private int m_ParameterIndex;
        #endregion

        private List<string> _parameters;
        /// <summary>
        /// Number of bytes of ByteParams actually in use; the array itself is usually longer.
        /// </summary>
        protected int ByteParamsLogicalLength = 0;
        /// <summary>
        /// Number of valid entries in Indexes after the last decode, one more than the number of
        /// parameters.
        /// </summary>
        protected int IndexesLogicalLength = 0;

        private ILogger logger;

        public SocketCommand(ILogger logger)
        {
            this.logger = logger;
            _instance = _instanceCounter = _instanceCounter + 1;
            _parameters = new List<string>();
            // ByteParams and Indexes stay null until the first write or read needs them.
            ByteParams = null;
            ParametersString = string.Empty;
            Indexes = null;
        }

        public byte[] ByteParams { get; set; }
        public int[] Indexes { get; set; }
        public override string ParametersString { get; set; }
        public override bool SaveParameters { get; set; }
        public override int Instance
        {
            get { return _instance; }
        }
        
        public override Connection Socket { get; set; }

        public override void Parse(string line)
        { }

        public override bool IsFree { get; set; }
        
        public override void AddParameter(int value)
        { 
            InitParamsArraysIfNecessary();

            // Reserves 11 bytes for the value and one for the separator; the loop repeats because
            // each reallocation adds only 512 bytes. Example: with 505 bytes used in a 512-byte
            // buffer, 505 + 12 > 512, so the buffer grows to 1024 before writing.
            while (ByteParamsLogicalLength + 11 + 1 > ByteParams.Length)
            {
                ReallocateByteParams();
            }

            ByteArray.AddSeparator(ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
            ByteArray.IntToByteArray(value, ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
        }

     
        public override void AddParameter(string value)
        {
            // Reserves four bytes per character as an upper bound for the encoded string; a null
            // value throws here on value.Length.
            int number = value.Length * 4;

            InitParamsArraysIfNecessary();

            while (ByteParamsLogicalLength + number + 1 > ByteParams.Length)
            {
                ReallocateByteParams();
            }

            ByteArray.AddSeparator(ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
            ByteArray.StrToByteArray(value, ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);           
        }

        
        public override void AddParameter(decimal value)
        {
            InitParamsArraysIfNecessary();

            // Reserves 32 bytes for the encoded decimal and passes 2 where the other overload
            // passes digitAfterComma.
            while (ByteParamsLogicalLength + 32 + 1 > ByteParams.Length)
            {
                ReallocateByteParams();
            }

            ByteArray.AddSeparator(ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
            ByteArray.DecimalToByteArray(value, ByteParams, ByteParamsLogicalLength, 2, out ByteParamsLogicalLength);
        }

        public override void AddParameter(decimal value, int digitAfterComma)
        {
            InitParamsArraysIfNecessary();

            while (ByteParamsLogicalLength + 32 + 1 > ByteParams.Length)
            {
                ReallocateByteParams();
            }

            ByteArray.AddSeparator(ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
            ByteArray.DecimalToByteArray(value, ByteParams, ByteParamsLogicalLength, digitAfterComma, out ByteParamsLogicalLength);
        }

        public override void AddParameter(bool value)
        {
            InitParamsArraysIfNecessary();

            while (ByteParamsLogicalLength + 1 + 1 > ByteParams.Length)
            {
                ReallocateByteParams();
            }

            ByteArray.AddSeparator(ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
            ByteArray.BoolToByteArray(value, ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
        }

        public override void AddParameter(long value)
        {
            InitParamsArraysIfNecessary();

            while (ByteParamsLogicalLength + 20 + 1 > ByteParams.Length)
            {
                ReallocateByteParams();
            }

            ByteArray.AddSeparator(ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
            ByteArray.LongToByteArray(value, ByteParams, ByteParamsLogicalLength, out ByteParamsLogicalLength);
        }

        public override void AddParameter(DateTime value)
        {
            // Stored as invariant-culture text, which AsDate parses back with the same culture.
            AddParameter(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void AddParameter(object value)
        {
            // Appends to the Parameters string list only, not to ByteParams, so AsInteger,
            // AsString and the other readers that use Indexes do not see it.
            Parameters.Add(value.ToString());
        }

       
        
        public override void AddParameter(double value)
        {
            AddParameter(value.ToString());
        }

        public override void AddParameter(ISocketCommand command)
        {
            // Flattens another command into this one: its name, then each of its parameters as
            // strings. The final Release gives up one reference to the nested command, so the
            // caller must pass in a reference it owns.
            AddParameter(command.Command);

            for (int i = 0; i < command.Parameters.Count; ++i)
            {
                AddParameter(command.Parameters[i]);
            }

            command.Release();
        }

        void InitParamsArraysIfNecessary()
        {
            // When the buffer already exists the logical length is kept, so new values append
            // after earlier ones.
            if(ByteParams == null)
            {
                ByteParams = new byte[ByteParamsCapacity];

                ByteParamsLogicalLength = 0;
            }
        }

        void ReallocateByteParams()
        {
            // Grows by a fixed 512 bytes and copies only the bytes in use.
            byte[] bContainer = new byte[ByteParams.Length + ByteParamsCapacity];

            for (int i = 0; i < ByteParamsLogicalLength; ++i)
            {
                bContainer[i] = ByteParams[i];
            }

            ByteParams = bContainer;
        }

        public override void Reset()
        {
            m_ParameterIndex = 0;
        }

        public override int NextAsInteger()
        {
            return AsInteger(m_ParameterIndex++);
        }

        public override bool NextAsBoolean()
        {
            return AsBoolean(m_ParameterIndex++);
        }

        public override string NextAsString()
        {
            return AsString(m_ParameterIndex++);
        }

        public override DateTime NextAsDate()
        {
            return AsDate(m_ParameterIndex++);
        }

        public override double NextAsDouble()
        {
            return AsDouble(m_ParameterIndex++);
        }

        public override decimal NextAsDecimal()
        {
            return AsDecimal(m_ParameterIndex++);
        }

        public override Guid NextAsGuid()
        {
            return AsGuid(m_ParameterIndex++);
        }

        public override long NextAsLong()
        {
            return AsLong(m_ParameterIndex++);
        }

        public override int ParameterIndex
        {
            get { return m_ParameterIndex; }
        }

        

        public override string ToNetStringMessage()
        {            
            return string.Empty;            
        }

        public override List<string> Parameters
        {
            get
            {
                // The list is built from ByteParams only while it is empty, so once it is filled,
                // later byte writes are not reflected until the list is cleared.
                if (_parameters == null || (_parameters.Count == 0))
                {
                    if (ByteParams != null)
                    {
                        if (Indexes == null)
                        {
                            Indexes = new int[IndexesCapacity];
                            IndexesLogicalLength = 0;
                        }

                        if (ByteParamsLogicalLength != 0)
                        {
                            int iIndexCounter = ByteArray.GetIndexCounter(ByteParams, 0, ByteParamsLogicalLength);

                            // When the buffer holds more than 128 index entries, Indexes is
                            // replaced with iIndexCounter + 1 entries; otherwise the existing
                            // array is reused.
                            if (iIndexCounter <= IndexesCapacity)
                            {
                                if (Indexes == null)
                                {
                                    Indexes = new int[IndexesCapacity];
                                }
                            }
                            else
                            {
                                Indexes = new int[iIndexCounter + 1];
                            }

                            ByteArray.Decode(ByteParams, 0, ByteParamsLogicalLength, Indexes, out IndexesLogicalLength);

                            // The last offset only closes the final parameter, so
                            // IndexesLogicalLength - 1 values are added.
                            for (int i = 0; i < IndexesLogicalLength - 1; ++i)
                                _parameters.Add(AsString(i));
                        }
                    }
                }
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }

        public override string Command { get; set; }
        public override string Ticket { get; set; }
        public override string System { get; set; }

        public override decimal AsDecimal(int index)
        {
            checkParamNum(index);

            // A parameter's bytes start one past its separator offset and end just before the next
            // offset.
            return ByteArray.GetDecimal(ByteParams, Indexes[index] + 1, Indexes[index + 1] - Indexes[index] - 1);
        }

        public override Guid AsGuid(int index)
        {
            return new Guid(AsString(index));
        }

        public override string AsString(int index)
        {            
            checkParamNum(index);

            // An end offset beyond the bytes in use and any exception while decoding both yield an
            // empty string.
            if (Indexes[index + 1] > ByteParamsLogicalLength)
                return string.Empty;

            try
            {
                return ByteArray.GetString(ByteParams, Indexes[index] + 1, Indexes[index + 1] - Indexes[index] - 1);
            }
            catch 
            { 
                return string.Empty; 
            } 
        }

        public override DateTime AsDate(int index)
        {
            checkParamNum(index);

            string val = ByteArray.GetString(ByteParams, Indexes[index] + 1, Indexes[index + 1] - Indexes[index] - 1);

            return Convert.ToDateTime(val, CultureInfo.InvariantCulture);
        }

        public override double AsDouble(int index)
        {
           // Reads from the Parameters string list rather than straight from the byte buffer.
           return Convert.ToDouble(this.Parameters[index]);
        }

        public override int AsInteger(int index)
        {
            checkParamNum(index);

            return ByteArray.GetInt(ByteParams, Indexes[index] + 1, Indexes[index + 1] - Indexes[index] - 1);
        }

        public override bool AsBoolean(int index)
        {
            // Only the text 1 counts as true; anything else, including an empty or failed read, is
            // false.
            return AsString(index) == "1" ? true : false;
        }

        public override long AsLong(int index)
        {
            checkParamNum(index);

            return ByteArray.GetLong(ByteParams, Indexes[index] + 1, Indexes[index + 1] - Indexes[index] - 1);
        }
       
        public override string ToString()
        {
            return ToNetStringMessage();
        }

        public override void AddRef()
        {
            _refCounter++;
        }

        public override void Release()
        {
            _refCounter--;

            // Reaching zero returns the command to the pool, and a count below zero is logged and
            // clamped. The counter must be zero before FreeObject, because FreeTcpCommand refuses
            // a command that is still referenced.
            if (_refCounter <= 0)
            {
                if(_refCounter < 0 && logger != null)
                    logger.Send("Counter != 0!!!", ErrorLevel.error);

                _refCounter = 0;                  
                FreeObject();
            }                  
        }

        public override int RefCounter
        {
            get { return _refCounter; }
        }

        protected virtual void FreeObject()
        {         
            // Zeroed first so the buffer starts empty on reuse and the Parameters getter, called
            // during the reset, has nothing to decode.
            ByteParamsLogicalLength = 0;

            ServerCommandPool.Instance.FreeTcpCommand(this);
        }

        private void checkParamNum(int iParam)
        {
            // Only logs an out-of-range index and does not throw, so the caller still reads from
            // Indexes.
            if (iParam >= IndexesLogicalLength - 1 && logger != null)
                logger.Send("Error in checkParamNum iParam: " + iParam + " IndexesLogicalLength: " + IndexesLogicalLength + " Command " + System + "," + Command, ErrorLevel.error);
        }       
    }
}
