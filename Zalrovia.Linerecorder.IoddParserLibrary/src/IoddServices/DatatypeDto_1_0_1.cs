/*
 * Wraps one IODD 1.0.1 data type and maps a button value to the textId of the named value it
 * stands for. The datatype can come from either the device-specific or the standard object model.
 * The constructor that was used sets one of the two datatype fields, and the other stays null.
 * getButtonName checks the fields in that order, picks the unsigned integer, integer or boolean
 * branch by runtime type, and hands the value list to a getValue overload. The array overloads
 * walk the items in order and call the object overload, which compares each single value's text
 * form with the button value. Misses, ranges, strings and unknown types all end in null, and
 * unknown types also log a warning through the inherited _logger.
 */
using System;
using Microsoft.Extensions.Logging;
using IoDDObjects = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;
using IoDDStandardObjects = Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_0_1;
namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;

internal class DatatypeDto_1_0_1 : AbstractVariableDto_1_0_1
{
	// Attribute.
	private	IoDDObjects.DatatypeT				mDatatype;
	/// <summary>
	/// Set only by the standard-model constructor; getIoddObject and getButtonName consult it only
	/// when mDatatype is null.
	/// </summary>
	private	IoDDStandardObjects.DatatypeT		mStandardDatatype;
			
	// Konstruktoren.
	public	DatatypeDto_1_0_1( IoDDObjects.DatatypeT         pDatatype )
	{
		mDatatype = pDatatype;
	}
	
	public	DatatypeDto_1_0_1( IoDDStandardObjects.DatatypeT pStandardDatatype )
	{
		mStandardDatatype = pStandardDatatype;
	}
	
	/// <summary>
	/// Returns the device-specific datatype if it is set, otherwise the standard one; throws when
	/// the constructor was given null, since then neither field is set.
	/// </summary>
	public object getIoddObject(  )
	{
		if (mDatatype != null)
		{
			return mDatatype;
		}
		if (mStandardDatatype != null)
		{
			return mStandardDatatype;
		}
		throw new System.Exception( "Datatype Object, Iodd Object not set." );	
	}
	
	/// <summary>
	/// Returns the textId of the named value whose value text equals buttonValue, or null. For an
	/// unsigned integer type with values 0 and 1 and buttonValue "1", the Items are scanned, the
	/// second entry matches, and its Name.textId is returned.
	/// </summary>
	public	string	getButtonName( string buttonValue )
	{
		// Die Instanz kann einen der beiden Datentypen enthalten.	
		// Deshalb muessen beide geprueft werden.
		if ( mDatatype != null )
		{
		
			// <UIntegerT>.
			if ( mDatatype is IoDDObjects.UIntegerT )
			{					
				IoDDObjects.UIntegerT lUIntegerT = (IoDDObjects.UIntegerT) mDatatype;
				
				string buttonName = getValue( buttonValue, lUIntegerT.Items );
				
				if (buttonName != null)
				{
					return buttonName;
				}
			}
			
			// <IntegerT>.
			else if ( mDatatype is IoDDObjects.IntegerT	)
			{				
				IoDDObjects.IntegerT lIntegerT = (IoDDObjects.IntegerT) mDatatype;
				
				string buttonName = getValue( buttonValue, lIntegerT.Items );
				
				if (buttonName != null)
				{
					return buttonName;
				}
			}
			
			// <BooleanT>.
			else if ( mDatatype is IoDDObjects.BooleanT )
			{				
				IoDDObjects.BooleanT lBooleanT = (IoDDObjects.BooleanT) mDatatype;
					
				string buttonName = getValue( buttonValue, lBooleanT.SingleValue );
				
				if (buttonName != null)
				{						
					return buttonName;
				}
			}
			
			// <StringT>.
			else if ( mDatatype is IoDDObjects.StringT )
			{				
			}
			
			else
			{					
				// Reached for any other datatype subtype; StringT has its own empty branch, so it
				// returns null without this warning.
				_logger.LogWarning( "Data type [getValue] unknown: " + mDatatype );
			}
		}
		else
		if ( mStandardDatatype != null )
		{
		
			// <UIntegerT>.
			if ( mStandardDatatype is IoDDStandardObjects.UIntegerT )
			{					
				IoDDStandardObjects.UIntegerT lUIntegerT = (IoDDStandardObjects.UIntegerT) mStandardDatatype;
				
				// The result is returned directly here, but both forms give the same outcome,
				// because falling through in the device-specific branch also ends in return null.
				return getValue( buttonValue, lUIntegerT.Items );
			}
			
			// <IntegerT>.
			else if ( mStandardDatatype is IoDDStandardObjects.IntegerT	)
			{				
				IoDDStandardObjects.IntegerT lIntegerT = (IoDDStandardObjects.IntegerT) mStandardDatatype;
				
				return getValue( buttonValue, lIntegerT.Items );
			}
			
			// <BooleanT>.
			else if ( mStandardDatatype is IoDDStandardObjects.BooleanT )
			{				
				IoDDStandardObjects.BooleanT lBooleanT = (IoDDStandardObjects.BooleanT) mStandardDatatype;
					
				return getValue( buttonValue, lBooleanT.SingleValue );
			}
			
			// <StringT>.
			else if ( mStandardDatatype is IoDDStandardObjects.StringT )
			{				
			}
			
			else
			{					
				_logger.LogWarning( "Data type [getValue] unknown: " + mStandardDatatype );
			}
		}
		
		// Konnte nicht gefunden werden.
		return null;	
	} // getButtonName
	
	/// <summary>
	/// Matches one value item by its type. Only single values are compared; range items fall into
	/// empty branches and return null. The comparison is an exact, case-sensitive match of
	/// value.ToString() against buttonValue, so a null buttonValue never matches. On a match, the
	/// item's Name must be non-null, because its textId is read directly.
	/// </summary>
	private	string	getValue( string buttonValue, object pValue )
	{
		// <UIntegerValue>.
		if (pValue is IoDDObjects.UIntegerValueT)
		{					
				IoDDObjects.UIntegerValueT lUIntegerValueT = (IoDDObjects.UIntegerValueT) pValue;
				
				// A value of 10 gives "10", so only the button value "10" selects this entry;
				// "010" does not.
				if ( lUIntegerValueT.value.ToString().Equals( buttonValue) )
				{						
					return lUIntegerValueT.Name.textId;
				}
				
				// Weitermachen.
		}
		else if ( pValue is IoDDObjects.UIntegerValueRangeT )
		{				
		}
		
		// <IntegerValuet>.
		else
		if ( pValue is IoDDObjects.IntegerValueT )
		{				
			IoDDObjects.IntegerValueT lIntegerValueT = (IoDDObjects.IntegerValueT) pValue;
			
			if ( lIntegerValueT.value.ToString().Equals( buttonValue) )
			{						
				return lIntegerValueT.Name.textId;
			}
				
			// Weitermachen.
		}
		else
		if ( pValue is IoDDObjects.IntegerValueRangeT )
		{				
		}
		
		// <BooleanValueT>.
		else
		if ( pValue is IoDDObjects.BooleanValueT )
		{				
			IoDDObjects.BooleanValueT lBooleanValueT = (IoDDObjects.BooleanValueT) pValue;
			
			if ( lBooleanValueT.value.ToString().Equals( buttonValue) )
			{						
				return lBooleanValueT.Name.textId;
			}
		}
		
		// ************ Standard. ************ //
		
		// <UIntegerValue>.
		else
		if (pValue is IoDDStandardObjects.UIntegerValueT)
		{					
			IoDDStandardObjects.UIntegerValueT lUIntegerValueT = (IoDDStandardObjects.UIntegerValueT) pValue;
			
			if ( lUIntegerValueT.value.ToString().Equals( buttonValue) )
			{						
				return lUIntegerValueT.Name.textId;
			}
				
			// Weitermachen.
		}
		else if ( pValue is IoDDStandardObjects.UIntegerValueRangeT )
		{				
		}
		
		// <IntegerValuet>.
		else
		if ( pValue is IoDDStandardObjects.IntegerValueT )
		{				
			IoDDStandardObjects.IntegerValueT lIntegerValueT = (IoDDStandardObjects.IntegerValueT) pValue;
			
			if ( lIntegerValueT.value.ToString().Equals( buttonValue) )
			{						
				return lIntegerValueT.Name.textId;
			}
				
			// Weitermachen.
		}
		else
		if ( pValue is IoDDStandardObjects.IntegerValueRangeT )
		{				
		}
		
		// <BooleanValueT>.
		else
		if ( pValue is IoDDStandardObjects.BooleanValueT )
		{				
			IoDDStandardObjects.BooleanValueT lBooleanValueT = (IoDDStandardObjects.BooleanValueT) pValue;
			
			if ( lBooleanValueT.value.ToString().Equals( buttonValue) )
			{						
				return lBooleanValueT.Name.textId;
			}
		}
		else
		{				
			// Null items and anything that is neither a device-specific nor a standard value type
			// land here, are logged, and the method then returns null.
			_logger.LogWarning( "unknown AbstractValueType: " + pValue );
		}
		
		// Konnte nicht gefunden werden.
		return null;
	} // getValue

	/// <summary>
	/// Returns the textId of the first item that matches, so when values are duplicated the earlier
	/// item wins; a null or empty array gives null.
	/// </summary>
	private	string	getValue( string pButtonValue, IoDDObjects.AbstractValueT[] 		pItems )
	{
		if (pItems == null)
		{
			return null;
		}
		foreach ( IoDDObjects.AbstractValueT lItem in pItems )
		{			
			string lValue = getValue( pButtonValue, lItem );
						
			// Gefunden?
			if ( lValue != null )
			{
				// Zurueck.
				return lValue;						
			}				
		}
		
		// Konnte nicht gefunden werden.
		return null;
	} // getValue
	
	/// <summary>
	/// Runs the same scan for standard-model items; it is protected rather than private, so derived
	/// classes can reuse it.
	/// </summary>
	protected	string	getValue( string pButtonValue, IoDDStandardObjects.AbstractValueT[] pItems )
	{
		if (pItems == null)
		{
			return null;
		}
		foreach ( IoDDStandardObjects.AbstractValueT lItem in pItems )
		{			
			string lValue = getValue( pButtonValue, lItem );
						
			// Gefunden?
			if ( lValue != null )
			{
				// Zurueck.
				return lValue;						
			}				
		}
		
		// Konnte nicht gefunden werden.
		return null;
	} // getValue
	
} // class DatatypeDto_1_0_1
