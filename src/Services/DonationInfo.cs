/*
 * Fixed donation details and a thank-you text, kept as compile-time constants, so their values are
 * copied into any assembly that uses them when it is built.
 */
namespace KatekizamCitalica.Services;

public static class DonationInfo
{
    public const string PayPalUrl         = "https://www.paypal.com/paypalme/exampledonor";
    public const string AccountHolderName = "Marko i Ana Horvat";
    public const string BankName          = "Volksbank Raiffeisenbank eG";
    public const string Iban              = "DE00 0000 0000 0000 0000 00";
    public const string ThankYouMessage   =
        "Sve aplikacije, programi i pomagala Zajednice Primjer su besplatne i " +
        "razvijene s ljubavlju prema braći i Isusu Kristu. Doniranjem će te " +
        "pomoći i ubrzati razvoj drugih programa. Posjetite nas na našem " +
        "kršćanskom portalu https://portal.example. Hvaljen Isus.";
}
