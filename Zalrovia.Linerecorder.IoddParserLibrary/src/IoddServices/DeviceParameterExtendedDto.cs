/*
 * Pairs a device parameter with the parsed IODD object it belongs to and an optional description
 * id. The constructor requires both the parameter and the object and throws otherwise. Afterwards,
 * the object can be replaced and the description id, which starts as null, can be set through
 * plain setters.
 */
using System;

using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;

internal class DeviceParameterExtendedDto 
{
	// Attribute.
	private	DeviceParameterDto mDeviceParameter;
	private object mIoddFileObject;
	private	string mDescriptionId;
	
	// Konstruktoren.
	public DeviceParameterExtendedDto( DeviceParameterDto pDeviceParameter, object pIoddFileObject )
	{
		// Sind die Daten ok?
		if ( pDeviceParameter == null )
		{
			throw new Exception( "null Value for DeviceParameterDto not allowed." );
		}
		if ( pIoddFileObject == null )
		{
			throw new Exception( "null Value for ioddFileObject not allowed." );
		}
		
		mDeviceParameter = pDeviceParameter;
		mIoddFileObject = pIoddFileObject;
	}
	
	// Methoden.
	
	public DeviceParameterDto getDeviceParameter()
	{
		return mDeviceParameter;
	}
	
	public object getIoddFileObject()
	{
		return mIoddFileObject;
	}
	
	/// <summary>
	/// Accepts any value, including null, because the constructor's checks are not repeated here.
	/// </summary>
	public void setIoddFileObject( object pIoddFileObject )
	{
		mIoddFileObject = pIoddFileObject;
	}
	
	public void setDescriptionId( string description ) 
	{
		this.mDescriptionId = description;
	}
	
	public String getDescriptionId()
	{
		return mDescriptionId;
	}

} // class DeviceParameterExtendedDto
