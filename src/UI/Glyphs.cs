namespace Cysazo.UI;

/// <summary>Codes Segoe Fluent Icons / MDL2 utilisés dans l'interface.</summary>
internal static class Glyphs
{
    /// <summary>
    /// Each value is one private-use character and only draws as the intended icon when rendered in
    /// the Segoe Fluent Icons or Segoe MDL2 Assets font; any other font shows a blank or
    /// placeholder box.
    /// </summary>
    public const string Search      = "\uE721"; // loupe
    public const string Add         = "\uE710"; // plus
    public const string Settings    = "\uE713"; // engrenage
    public const string Copy        = "\uE8C8"; // copier
    public const string Edit        = "\uE70F"; // editer
    public const string Star        = "\uE734"; // favori
    /// <summary>
    /// Star and StarFilled are the two states of the favourite toggle.
    /// </summary>
    public const string StarFilled  = "\uE735"; // favori (plein)
    public const string Eye         = "\uE890"; // afficher
    /// <summary>
    /// Eye and EyeOff are paired to show or hide a secret.
    /// </summary>
    public const string EyeOff      = "\uED1A"; // masquer
    public const string Delete      = "\uE74D"; // supprimer
    public const string Lock        = "\uE72E"; // verrouilé
    public const string Key         = "\uE8D7"; // clé
    public const string Folder      = "\uE8B7"; // dossier
    public const string Cloud       = "\uE753"; // cloud
    public const string Person      = "\uE77B"; // personne
    public const string People      = "\uE716"; // personnes
    public const string Globe       = "\uE774"; // web
    public const string OpenLink    = "\uE8A7"; // lien externe
    public const string Calendar    = "\uE787"; // calendrier
    public const string Sync        = "\uE895"; // synchroniser
    public const string Grid        = "\uF0E2"; // grille / toutes
    public const string Close       = "\uE8BB"; // fermer
    /// <summary>
    /// Minimize, Maximize and Restore are consecutive code points.
    /// </summary>
    public const string Minimize    = "\uE921"; // minimiser
    public const string Maximize    = "\uE922"; // maximiser
    public const string Restore     = "\uE923"; // restaurer
    public const string Accept      = "\uE8FB"; // valider
    public const string Shield      = "\uEA18"; // sécurité
    public const string Refresh     = "\uE72C"; // recharger
    public const string Save        = "\uE74E"; // sauvegarder
    public const string Clear       = "\uE894"; // effacer
    public const string Info        = "\uE946"; // info
}
