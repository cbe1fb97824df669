namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Controls how much data the data holder updates, tracks and loads when it is initialized.
    /// </summary>
    public enum InitializationModes
    {
        /// <summary>
        ///  Vollständige Initialisierung des Datenhalter (LANGSAMER)
        ///  incl. Update bestehender Daten
        ///  incl. Änderungstracing zu allen Daten
        ///  incl. Lade alle Sprachen
        /// </summary>
        FullInitializationWithUpdate,
        /// <summary>
        ///  Vollständige Initialisierung des Datenhalter
        ///  incl. Update bestehender Daten
        ///  ohne das Änderungstracing zu allen Daten
        ///  incl. Lade alle Sprachen
        /// </summary>
        FullInitializationWithUpdateNoHistory,
        /// <summary>
        /// Vollständige Initialisierung des Datenhalter
        ///  incl. Update bestehender Daten
        ///  ohne das Änderungstracing zu allen Daten
        ///  incl. Lade alle Sprachen
        /// </summary>
        FullInitializationNoHistory,
        /// <summary>
        ///  Vollständige Initialisierung des Datenhalter
        ///  ohne das Updaten von bestehende Daten
        ///  incl. Änderungstracing zu allen Daten
        ///  incl. Lade alle Sprachen
        /// </summary>
        FullInitialization,
        /// <summary>
        ///  Vollständige Initialisierung des Datenhalter
        ///  ohne Kulturdaten (nur die neutralen Kulturdaten)
        /// </summary>
        FullInitializationNoLocalization,
        /// <summary>
        ///  Vollständige Initialisierung des Datenhalter
        ///  ohne das Updaten von bestehende Daten
        ///  incl. Änderungstracing zu allen Daten
        ///  incl. Lade alle Sprachen
        /// </summary>
        FullInitializationNoStaging,
        /// <summary>
        ///  Vollständige Initialisierung des Datenhalter
        ///  ohne das Updaten von bestehende Daten
        ///  incl. Änderungstracing zu allen Daten
        ///  incl. Lade alle Sprachen
        /// </summary>
        FullInitializationNoStagingNoLocalization,
        /// <summary>
        /// Full initialization that skips the version check.
        /// </summary>
        FullInitializationNoVersionCheck,
        /// <summary>
        ///  Minimale Initialisierung des Datenhalter
        ///  KEIN update bestehender Daten des Datenhalters
        ///  KEIN Änderungstracing zu den Daten
        ///  Es werden nur die Daten der aktuellen Standard Kultur und der neutralen Kulturdaten geladen
        /// </summary>
        MinimalInitialization,
        /// <summary>
        ///  UNTERSTÜTZTE Initialisierung des Datenhalter
        ///  KEIN update bestehender Daten des Datenhalters
        ///  KEIN Änderungstracing zu den Daten
        ///  Es werden nur die Daten der aktuellen Standard Kultur und der neutralen Kulturdaten geladen
        /// </summary>
        MinimalInitializationPreloadEntities,
        MinimalInitializationNoStaging,
        FullInitializationOverRolledBackSchema
    }
}
