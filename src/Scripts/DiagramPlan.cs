/*
 * Holds plan symbol drawings as string constants, one per fixture, outlet or switch, looked up by
 * name. Being const, each value is compiled into the code that reads it, so changing a drawing
 * means rebuilding every caller and not just this class.
 */
namespace elronor
{
    // Symboles du plan (fragments SVG dessines en #000000) ; les dessins ne sont pas fournis : chaque symbole est vide.
    public static class DiagramPlan
    {
        public const string AlimentationVRE = "";
        public const string AppliqueMurale = "";
        public const string AttenteEvier = "";
        public const string AttenteExterieur = "";
        public const string AttenteFrigo = "";
        public const string AttenteLaveLinge = "";
        public const string AttenteLaveMain = "";
        public const string AttenteLaveVaisselle = "";
        public const string AttenteMeubleVasque = "";
        public const string Baignoire = "";
        public const string Bloc_2PC = "";
        public const string Bloc_2PC2RJ45 = "";
        public const string Bloc_2PC2RJ45TV = "";
        public const string Bloc_2PCH = "";
        public const string Bloc_2PCRJ45TV = "";
        public const string Bloc_3PC = "";
        public const string Bloc_3PCH = "";
        public const string Bloc_PCRJ45 = "";
        public const string Bloc_PCRJ45TV = "";
        public const string Bloc_PCUSB = "";
        public const string CommandeVolet = "";
        public const string Douche = "";
        public const string InterrupteurDouble = "";
        public const string InterrupteurDoublePC = "";
        public const string InterrupteurSimple = "";
        public const string InterrupteurSimplePC = "";
        public const string InterrupteurVVDouble = "";
        public const string InterrupteurVVDoublePC = "";
        public const string InterrupteurVVPC = "";
        public const string InterrupteurVaEtVient = "";
        public const string LaveMains = "";
        public const string Plafonnier = "";
        public const string PriseCourant16AT = "";
        public const string PriseCourant16ATEtanche = "";
        public const string PriseCourantH = "";
        public const string PriseFour = "";
        public const string PriseHotte = "";
        public const string PriseMicroOnde = "";
        public const string PrisePlaqueCuisson = "";
        public const string PriseRJ45 = "";
        public const string PriseTV = "";
        public const string PriseUSB = "";
        public const string Radiateur = "";
        public const string SecheServiette = "";
        public const string SortieCable = "";
        public const string Vasque = "";
        public const string WCStandard = "";
        public const string WCSuspended = "";
    }
}
