/*
 * Signature for a function that takes a field config and its value and returns the value to use in
 * its place.
 */
namespace GameCore
{
    public delegate ConfigFieldValue ProcessFieldValueDelegate(ConfigAccessor fieldConfig, ConfigFieldValue value);
}
