/*
 * Describes one subsystem: its code, a UDP flag, and its type, stored as an assembly-qualified
 * name string that SystemType resolves.
 */
using System;

class SystemConfiguration
{
	public SystemConfiguration()
	{
	}
	public string Code
	{
		get;
		set;
	}
	public string Type
	{
		get;
		set;
	}
	
	public Type SystemType
	{
		get
		{
			return System.Type.GetType(Type);
		}
		set
		{
            Type = value.AssemblyQualifiedName;
		}
	}
	
	public bool Udp
	{
		get;
		set;
	}
}
