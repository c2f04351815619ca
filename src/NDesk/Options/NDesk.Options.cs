/*
 * Declares an option callback delegate and the ways an option takes values.
 */
using System.Security.Permissions;
namespace NDesk.Options
{
	public delegate void OptionAction<TKey, TValue> (TKey key, TValue value);

	public enum OptionValueType
	{
		None, 
		Optional,
		Required,
	}
}
