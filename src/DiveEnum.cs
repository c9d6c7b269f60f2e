// Conteneur des types de DIVE importe par MIVATIXManager ; les enumerations du projet sont declarees a la racine.
public static class DiveEnum
{
}
