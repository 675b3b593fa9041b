/*
 * Declares an empty internal class with no members or behavior.
 */
namespace Obvabex.Services.DocuSignAPI
{
    class Class1
    {
    }
}
