/*
 * Numbered address kinds; the contact readers store the fax name as text.
 */
namespace GARTEVIO.Exchange
{
    enum AddressType
    {
        email=1,
        fax=2
    }
}
