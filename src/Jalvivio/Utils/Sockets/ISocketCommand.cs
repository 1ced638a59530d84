/*
 * Contract for a network command: a system, command name and ticket header plus an ordered list of
 * typed parameters. Writers append values with the AddParameter overloads. Readers fetch them
 * either by index with the As methods or in order with the Next methods, whose cursor Reset
 * rewinds to zero. Instances are reference counted through IRefCounter and marked with IsFree, so
 * a pool can lend them out and take them back once the last reference is released.
 */
using System;
using System.Collections.Generic;

namespace Jalvivio.Utils.Sockets
{
    abstract class ISocketCommand : IRefCounter
    {
        public abstract int Instance { get; }
		public abstract string Command { get; set; }
		public abstract string Ticket { get; set; }
        public abstract string System { get; set; }
        public abstract List <string> Parameters { get; set; }
		/// <summary>
		/// Position of the next parameter the Next methods will read.
		/// </summary>
		public abstract int ParameterIndex {get;}
        public abstract Connection Socket { get; set; }
        public abstract bool IsFree { get; set; }

        /// <summary>
        /// Renders the command as the text sent over the socket; Parse fills a command from such
        /// text.
        /// </summary>
        public abstract string ToNetStringMessage();

        public abstract void Parse(string line);

        public abstract void  AddParameter(int value);
        public abstract int AsInteger(int index);
        public abstract bool AsBoolean(int index);
        public abstract string AsString(int index);
        public abstract DateTime AsDate(int index);
        public abstract double AsDouble(int index);
        public abstract decimal AsDecimal(int index);
        public abstract Guid AsGuid(int index);

        public abstract void  AddParameter(string value);
        public abstract void  AddParameter(decimal value);
        public abstract void  AddParameter(decimal value, int digitAfterComma);
        public abstract void  AddParameter(bool value);
        public abstract void  AddParameter(object value);
        public abstract void  AddParameter(DateTime value);
        public abstract void  AddParameter(double value);
        public abstract void  AddParameter(long value);
        public abstract void  AddParameter(ISocketCommand command);
        public abstract void Reset();
        public abstract int NextAsInteger();
        public abstract bool NextAsBoolean();
        public abstract  string NextAsString();
        public abstract DateTime NextAsDate();
        public abstract double NextAsDouble();
        public abstract decimal NextAsDecimal();
        public abstract Guid NextAsGuid();
        public abstract long NextAsLong();

        public abstract long AsLong(int index); 
        public abstract string ParametersString { get; set; }
        public abstract bool SaveParameters { get; set; }
    }
}
