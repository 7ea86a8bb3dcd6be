// Stand-in for the smart-card reader layer: the kinds of card it knows, taken from the card kind
// that the readers file gives (see WScWrapper.cs).
namespace IXDALOR.Signature.WindScardWrapper
{
    public enum KnownCardsState
    {
        CIPHERSIGNCARDPRESENT,
        SIGCARDPRESENT,
        UNKNOWNCARDPRESENT
    }

    public static class KnownCardsProviders
    {
        public static KnownCardsState EvaluateCardState(StateOfReader state)
        {
            switch (state.CardKind.ToLower())
            {
                case "ciphersign":
                    return KnownCardsState.CIPHERSIGNCARDPRESENT;
                case "sign":
                    return KnownCardsState.SIGCARDPRESENT;
                default:
                    return KnownCardsState.UNKNOWNCARDPRESENT;
            }
        }

        public static string TranslateKnownCardStateToString(KnownCardsState state)
        {
            switch (state)
            {
                case KnownCardsState.CIPHERSIGNCARDPRESENT:
                    return "Tarjeta de firma y cifrado en el lector.";
                case KnownCardsState.SIGCARDPRESENT:
                    return "Tarjeta de firma en el lector.";
                default:
                    return "Tarjeta de tipo desconocido en el lector.";
            }
        }
    }
}
