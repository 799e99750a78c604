/*
 * Lets callers ask whether registry and DNS access are available.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;

namespace Velnefen.Search.HtmlParser
{
    public interface IPermissionHelper
    {
	bool GetIsRegistryAvailable();
	bool GetIsDnsAvailable();
    }
}
