/*
 * The requesting-user-name operation attribute, sent as a name without language.
 */
namespace Evritro.Printing.Ipp.Standard.Operation
{
    public class RequestingUserName : IppAttribute
    {
        public RequestingUserName(string userName)
            : base(IppAttributeTag.Operation, IppAttributeTag.NameWithoutLanguage, "requesting-user-name", userName)
        {
        }
    }
}
