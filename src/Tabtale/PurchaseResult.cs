/*
 * Holds the outcome of a purchase: whether it succeeded, and the item id.
 */
namespace Tabtale
{
    public class PurchaseResult
    {
        public bool success;
        public string id;
    }
}
