// Stand-in for the maker's crypto library as imported under the name Evvonex.Base.Crypto: the DB cipher presets,
// the same ones that Bf.Base.Crypto holds.
namespace Evvonex.Base.Crypto
{
    public static class CipherDB
    {
        public static readonly Bf.Base.Crypto.Cipher BF8_DES = Bf.Base.Crypto.CipherDB.BF8_DES;
    }
}
