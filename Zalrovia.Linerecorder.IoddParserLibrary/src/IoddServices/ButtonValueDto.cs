/*
 * Carries the display data for one button value as six independent, settable string properties
 * that have no defaults beyond null.
 */
namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;

internal class ButtonValueDto
{
	// Konstruktoren.
	public	ButtonValueDto()
	{
	}
	
	// Eigenschaften.
	public	string	buttonValue	{ get; set; }
	public	string	textId		{ get; set; }
	public	string	name		{ get; set; }
	public	string	diplayFormat	{ get; set; }
	public	string	description	{ get; set; }
	public	string	dataType	{ get; set; }
	
} // class ButtonValueDto
