/*
 * Internal class with only an empty constructor and no members.
 */
namespace Gallerel.CloudServer.Elements.Common
{
internal class HttpRequestTypes
{
	public HttpRequestTypes()
	{
	}
}
}
