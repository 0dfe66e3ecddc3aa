/*
 * Holds the catalog of user-interface strings for five languages and turns English source text
 * into the active language. The static constructor builds a dictionary from pipe-separated rows,
 * then adds more entries through Register. Every entry is keyed on the exact English text and
 * stores French, Italian, German and Spanish, in the order those codes follow "en" in Codes.
 * Select sets the shared active language and the UI culture; T, Format, Error and Refresh all read
 * that shared state. English, and any key with no entry, comes back as the key itself, so text
 * with no translation still shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace AITextRewriter;

/// <summary>
/// Static state is set up once, by the static constructor, before any static field or method is
/// first used. The three const strings are the exception: const values are compiled into the
/// caller, so reading them does not run the constructor.
/// </summary>
public static class UiText
{
    /// <summary>
    /// Also serves as the English catalog key. RegisterAdvisory registers the translations under
    /// this constant, so T(AdvisoryNotice) returns the localized notice. Editing the English
    /// wording here re-keys the entry and keeps the translations attached. Because the value is
    /// const, another assembly that references it keeps the text it was compiled with until it is
    /// rebuilt.
    /// </summary>
    public const string AdvisoryNotice = "AI suggestion only. Results depend on the selected model and may contain invented or incorrect information. Do not treat them as valid until you check the original and an independent reliable source.";
    /// <summary>
    /// Same key pattern as AdvisoryNotice. The constant itself is always English, so callers get
    /// the localized form only by passing it through T or Refresh.
    /// </summary>
    public const string UnverifiedResult = "Unverified AI suggestion. Check it against the original and an independent reliable source before use.";
    /// <summary>
    /// Registered with the other two result notices in RegisterAdvisory. Refresh maps any of its
    /// four translations back to this key when the language changes, so each translation must
    /// remain unique to this entry.
    /// </summary>
    public const string FlaggedResult = "Unverified suggestion: quality checks raised concerns. Compare it with the original and another reliable source.";
    /// <summary>
    /// Maps each English string to exactly four translations, in the order of Codes after "en":
    /// index 0 French, 1 Italian, 2 German, 3 Spanish. English is never stored as a value, because
    /// T returns the key for it. The reference is assigned once in the static constructor, but
    /// Register keeps writing into the contents.
    /// </summary>
    private static readonly Dictionary<string, string[]> Catalog;
    /// <summary>
    /// The position of each code drives every lookup, because T subtracts one from it to index the
    /// translation array. Reordering or inserting codes without reordering every row and every
    /// Register argument would return another language's text with no error. "en" must stay at
    /// position 0; that is what gives it index -1 and sends T to the key fallback.
    /// </summary>
    public static readonly string[] Codes = ["en", "fr", "it", "de", "es"];
    /// <summary>
    /// Parallel to Codes by index, with each name written in its own language, so it reads the same
    /// whatever language is active. These are not catalog keys and are never passed through T here.
    /// </summary>
    public static readonly string[] Names = ["English", "Français", "Italiano", "Deutsch", "Español"];
    /// <summary>
    /// Only Select changes this, and Select stores only members of Codes, so T always finds it.
    /// Until Select is first called the value is "en", so every lookup returns its key.
    /// </summary>
    public static string Language { get; private set; } = "en";
    /// <summary>
    /// Order matters here. Catalog must be assigned before the Register calls, because Register
    /// writes into it and would otherwise hit a null dictionary. An exception anywhere in this
    /// constructor surfaces as TypeInitializationException, and every later use of the type fails
    /// for the rest of the process.
    /// </summary>
    static UiText()
    {
        // ToDictionary throws ArgumentException on a duplicate key. Two rows with the same English
        // text would therefore stop the whole type from initializing.
        Catalog = BuildCatalog();
        // Register assigns through the indexer, so these three calls can replace a row from
        // BuildCatalog without an error. For a key registered in more than one place, the last
        // call wins, and RegisterAdvisory runs last.
        RegisterServices();
        RegisterModels();
        RegisterAdvisory();
    }
    /// <summary>
    /// Registers the three result notices through their constants, plus the help and result-area
    /// texts. These are ordinary C# literals, so "\r\n" is already a real carriage return and line
    /// feed and needs none of the conversion BuildCatalog applies.
    /// </summary>
    private static void RegisterAdvisory()
    {
        // Argument order is fixed by Register: French, Italian, German, Spanish. Swapping two
        // arguments would show one language's text under another language's code, and nothing
        // checks for it.
        Register(AdvisoryNotice, "Suggestion d’IA uniquement. Le résultat dépend du modèle choisi et peut contenir des informations inventées ou inexactes. Ne le considérez pas comme valide sans vérifier l’original et une source fiable indépendante.", "Solo un suggerimento dell’IA. Il risultato dipende dal modello scelto e può contenere informazioni inventate o errate. Non considerarlo valido prima di verificare l’originale e una fonte affidabile indipendente.", "Nur ein KI-Vorschlag. Ergebnisse hängen vom gewählten Modell ab und können erfundene oder falsche Angaben enthalten. Erst nach Abgleich mit dem Original und einer unabhängigen zuverlässigen Quelle als gültig ansehen.", "Solo una sugerencia orientativa de IA. El resultado depende del modelo elegido y puede contener información inventada o incorrecta. No lo des por válido hasta contrastarlo con el original y una fuente fiable independiente.");
        Register(UnverifiedResult, "Suggestion d’IA non vérifiée. Comparez-la à l’original et à une source fiable indépendante avant utilisation.", "Suggerimento IA non verificato. Confrontalo con l’originale e una fonte affidabile indipendente prima dell’uso.", "Ungeprüfter KI-Vorschlag. Vor Nutzung mit dem Original und einer unabhängigen zuverlässigen Quelle abgleichen.", "Sugerencia de IA sin verificar. Contrástala con el original y una fuente fiable independiente antes de usarla.");
        Register(FlaggedResult, "Suggestion non vérifiée : les contrôles ont relevé des problèmes possibles. Comparez-la à l’original et à une autre source fiable.", "Suggerimento non verificato: i controlli hanno rilevato possibili problemi. Confrontalo con l’originale e un’altra fonte affidabile.", "Ungeprüfter Vorschlag: Qualitätsprüfungen melden Bedenken. Mit dem Original und einer anderen zuverlässigen Quelle vergleichen.", "Sugerencia sin verificar: las comprobaciones detectaron posibles problemas. Contrástala con el original y otra fuente fiable.");
        // Once an entry is in Catalog, nothing records whether it came from a Register call or a
        // BuildCatalog row; both behave the same in T and Refresh.
        Register("Help", "Aide", "Aiuto", "Hilfe", "Ayuda");
        Register("AI guidance and help", "Conseils et aide pour l’IA", "Guida e aiuto per l’IA", "KI-Hinweise und Hilfe", "Orientación y ayuda sobre IA");
        // The key contains a real CRLF, so a caller must pass the same line break to T. Text whose
        // line endings were turned into a bare LF would not match and would come back unchanged,
        // in English.
        Register("AI suggestions appear here.\r\nVerify them independently before using them.",
            "Les suggestions de l’IA apparaissent ici.\r\nVérifiez-les de façon indépendante avant de les utiliser.",
            "I suggerimenti dell’IA appaiono qui.\r\nVerificali in modo indipendente prima di usarli.",
            "Hier erscheinen KI-Vorschläge.\r\nVor der Nutzung unabhängig überprüfen.",
            "Las sugerencias de IA aparecen aquí.\r\nContrástalas de forma independiente antes de usarlas.");
    }

    /// <summary>
    /// Each row is English|French|Italian|German|Spanish. A row is trimmed of trailing carriage
    /// returns and split on '|'; the first field becomes the key and the rest become the
    /// translation array. The literal two-character pairs, written "\\r\\n" in the source, are then
    /// replaced by a real CRLF in the key and in each value, so "A|B\\r\\nC|…" yields the French
    /// value "B", CRLF, "C". A '|' inside any text would shift every later language by one slot. A
    /// row with fewer than five fields gives a shorter array, and T then throws
    /// IndexOutOfRangeException for the languages with no field.
    /// </summary>
    private static Dictionary<string, string[]> BuildCatalog() => new[]
        {
            "Correct|Corriger|Correggi|Korrigieren|Corregir",
            "Summarize|Résumer|Riassumi|Zusammenfassen|Resumir",
            "Simplify|Simplifier|Semplifica|Vereinfachen|Simplificar",
            "Professional|Professionnel|Professionale|Professionell|Profesional",
            "Translate|Traduire|Traduci|Übersetzen|Traducir",
            "Translate to|Traduire en|Traduci in|Zielsprache|Traducir a",
            "Apply|Appliquer|Applica|Anwenden|Aplicar",
            "Use as original|Utiliser comme original|Usa come originale|Als Original verwenden|Usar como original",
            "Copy result|Copier le résultat|Copia risultato|Ergebnis kopieren|Copiar resultado",
            "Clear|Effacer|Cancella|Leeren|Borrar",
            "Model info|Infos du modèle|Info modello|Modellinfo|Info del modelo",
            "Cancel|Annuler|Annulla|Abbrechen|Cancelar",
            "Initial setup|Configuration|Configurazione|Einrichtung|Configuración",
            "Close|Fermer|Chiudi|Schließen|Cerrar",
            "Check updates|Vérifier les mises à jour|Controlla aggiornamenti|Updates prüfen|Buscar actualizaciones",
            "Restore previous|Restaurer la précédente|Ripristina precedente|Vorherige wiederherstellen|Restaurar anterior",
            "Uninstall model|Désinstaller le modèle|Disinstalla modello|Modell entfernen|Desinstalar modelo",
            "Yes|Oui|Sì|Ja|Sí",
            "No|Non|No|Nein|No",
            "OK|OK|OK|OK|Aceptar",
            "Interface language|Langue de l’interface|Lingua dell’interfaccia|Oberflächensprache|Idioma de la interfaz",
            "English|Anglais|Inglese|Englisch|Inglés",
            "Spanish|Espagnol|Spagnolo|Spanisch|Español",
            "Catalan|Catalan|Catalano|Katalanisch|Catalán",
            "French|Français|Francese|Französisch|Francés",
            "German|Allemand|Tedesco|Deutsch|Alemán",
            "Italian|Italien|Italiano|Italienisch|Italiano",
            "Portuguese|Portugais|Portoghese|Portugiesisch|Portugués",
            "LOCAL AI  /  YOUR WORDS, REFINED|IA LOCALE / VOS MOTS, AMÉLIORÉS|IA LOCALE / LE TUE PAROLE, MIGLIORATE|LOKALE KI / BESSERE FORMULIERUNGEN|IA LOCAL / TUS PALABRAS, MEJORADAS",
            "01  Original text|01  Texte original|01  Testo originale|01  Originaltext|01  Texto original",
            "SOURCE LANGUAGE · AUTO|LANGUE SOURCE · AUTO|LINGUA ORIGINALE · AUTO|AUSGANGSSPRACHE · AUTO|IDIOMA ORIGINAL · AUTO",
            "02  AI rewrite|02  Réécriture IA|02  Riscrittura IA|02  KI-Neufassung|02  Reescritura IA",
            "REVIEW BEFORE APPLYING|RELIRE AVANT D’APPLIQUER|RIVEDI PRIMA DI APPLICARE|VOR DEM ANWENDEN PRÜFEN|REVISAR ANTES DE APLICAR",
            "{0:N0} characters · Preview only|{0:N0} caractères · Aperçu|{0:N0} caratteri · Anteprima|{0:N0} Zeichen · Vorschau|{0:N0} caracteres · Vista previa",
            "{0:N0} / {1:N0} characters|{0:N0} / {1:N0} caractères|{0:N0} / {1:N0} caratteri|{0:N0} / {1:N0} Zeichen|{0:N0} / {1:N0} caracteres",
            "Paste text, select an action, and review the result.|Collez du texte, choisissez une action et relisez le résultat.|Incolla il testo, scegli un’azione e rivedi il risultato.|Text einfügen, Aktion wählen und Ergebnis prüfen.|Pega texto, elige una acción y revisa el resultado.",
            "Puts the reviewed result back into the original input text.|Remplace le texte original par le résultat relu.|Inserisce il risultato rivisto nel testo originale.|Übernimmt das geprüfte Ergebnis in den Originaltext.|Incorpora el resultado revisado al texto original.",
            "Start with your words.\\r\\nPaste a draft here, or select just the passage you want to improve.|Commencez par vos mots.\\r\\nCollez un brouillon ou sélectionnez le passage à améliorer.|Inizia con le tue parole.\\r\\nIncolla una bozza o seleziona il brano da migliorare.|Beginnen Sie mit Ihrem Text.\\r\\nEntwurf einfügen oder die zu verbessernde Passage auswählen.|Empieza con tus palabras.\\r\\nPega un borrador o selecciona el fragmento que quieras mejorar.",
            "A clearer version starts here.\\r\\nChoose an action above to generate your local AI rewrite.|Une version plus claire commence ici.\\r\\nChoisissez une action pour lancer la réécriture locale.|Una versione più chiara inizia qui.\\r\\nScegli un’azione per avviare la riscrittura IA locale.|Hier entsteht eine klarere Fassung.\\r\\nWählen Sie oben eine Aktion für die lokale KI.|Una versión más clara empieza aquí.\\r\\nElige una acción para generar la reescritura con IA local.",
            "Local model profile. Large profiles are experimental. Open Model info for download size and memory targets.|Profil local. Les grands profils sont expérimentaux. Consultez les infos du modèle pour la taille et la mémoire.|Profilo locale. I profili grandi sono sperimentali. Consulta Info modello per dimensioni e memoria.|Lokales Modellprofil. Große Profile sind experimentell. Downloadgröße und Speicherbedarf stehen unter Modellinfo.|Perfil local. Los perfiles grandes son experimentales. Consulta Info del modelo para tamaño y memoria.",
            "Model changed. See Model info for memory and quality limits; Initial setup downloads only this profile.|Modèle modifié. Consultez ses limites dans Infos du modèle ; Configuration télécharge uniquement ce profil.|Modello cambiato. Consulta limiti e memoria in Info modello; Configurazione scarica solo questo profilo.|Modell geändert. Speicher- und Qualitätsgrenzen stehen unter Modellinfo; Einrichtung lädt nur dieses Profil.|Modelo cambiado. Consulta sus límites en Info del modelo; Configuración descarga solo este perfil.",
            "Model release|Version du modèle|Versione del modello|Modellversion|Versión del modelo",
            "Local AI · Model, release and storage|IA locale · Modèle, version et stockage|IA locale · Modello, versione e spazio|Lokale KI · Modell, Version und Speicher|IA local · Modelo, versión y almacenamiento",
            "Selected model release and installation status|Version sélectionnée et état d’installation|Versione selezionata e stato d’installazione|Gewählte Modellversion und Installationsstatus|Versión seleccionada y estado de instalación",
            "Model file present. Its SHA-256 is checked before inference; presence alone is not verification.|Fichier présent. Son SHA-256 est vérifié avant l’inférence ; sa présence ne garantit pas son intégrité.|File presente. Il suo SHA-256 viene verificato prima dell’inferenza; la presenza non ne garantisce l’integrità.|Modelldatei vorhanden. SHA-256 wird vor der Inferenz geprüft; Vorhandensein allein ist keine Prüfung.|Archivo presente. Su SHA-256 se verifica antes de la inferencia; su presencia no garantiza la integridad.",
            "Model not installed. Initial setup downloads this pinned release.|Modèle non installé. Configuration télécharge cette version précise.|Modello non installato. Configurazione scarica questa versione fissata.|Modell nicht installiert. Einrichtung lädt diese festgelegte Version.|Modelo no instalado. Configuración descarga esta versión fijada.",
            "Confirm model removal|Confirmer la suppression|Conferma rimozione|Entfernen bestätigen|Confirmar eliminación",
            "Selected model removed. Initial setup downloads the same pinned release again.|Modèle supprimé. Configuration permet de retélécharger la même version.|Modello rimosso. Configurazione può scaricare di nuovo la stessa versione.|Modell entfernt. Einrichtung lädt dieselbe festgelegte Version erneut.|Modelo eliminado. Configuración puede descargar otra vez la misma versión.",
            "Selected model was already absent.|Le modèle était déjà absent.|Il modello era già assente.|Das Modell war bereits nicht vorhanden.|El modelo ya estaba ausente.",
            "Model could not be removed. |Impossible de supprimer le modèle. |Impossibile rimuovere il modello. |Modell konnte nicht entfernt werden. |No se pudo eliminar el modelo. ",
            "Model removal|Suppression du modèle|Rimozione modello|Modell entfernen|Eliminación del modelo",
            "Checking previous model…|Vérification du modèle précédent…|Verifica del modello precedente…|Vorheriges Modell wird geprüft…|Comprobando el modelo anterior…",
            "Checking model release metadata online; your text stays local…|Vérification en ligne de la version ; votre texte reste local…|Verifica online della versione; il testo resta locale…|Versionsdaten werden online geprüft; Ihr Text bleibt lokal…|Comprobando la versión en línea; tu texto permanece local…",
            "No previous release recorded.|Aucune version précédente enregistrée.|Nessuna versione precedente registrata.|Keine vorherige Version gespeichert.|No hay ninguna versión anterior registrada.",
            "No new model weights found for this model and quantization. Repository-only changes do not require a download.|Aucun nouveau poids pour ce modèle et cette quantification. Les changements du dépôt seuls ne nécessitent pas de téléchargement.|Nessun nuovo peso per questo modello e quantizzazione. Le sole modifiche al repository non richiedono download.|Keine neuen Gewichte für dieses Modell und diese Quantisierung. Reine Repository-Änderungen erfordern keinen Download.|No hay pesos nuevos para este modelo y cuantización. Los cambios exclusivos del repositorio no requieren descarga.",
            "Restore the previous verified model file?|Restaurer le fichier précédent vérifié ?|Ripristinare il file precedente verificato?|Vorherige geprüfte Modelldatei wiederherstellen?|¿Restaurar el archivo anterior verificado?",
            "Download and activate this revision? The previous model is kept for rollback. The new release is not quality- or runtime-tested by this app. A larger file may require more memory; compatibility and improved quality are not guaranteed.|Télécharger et activer cette révision ? Le modèle précédent est conservé. Cette version n’a pas été testée pour sa qualité ou sa compatibilité. Un fichier plus grand peut nécessiter plus de mémoire ; aucune amélioration n’est garantie.|Scaricare e attivare questa revisione? Il modello precedente viene conservato. La nuova versione non è stata testata per qualità o compatibilità. Un file più grande può richiedere più memoria; i miglioramenti non sono garantiti.|Diese Revision herunterladen und aktivieren? Das vorherige Modell bleibt erhalten. Qualität und Laufzeitkompatibilität wurden nicht geprüft. Größere Dateien können mehr Speicher erfordern; Verbesserungen sind nicht garantiert.|¿Descargar y activar esta revisión? Se conserva el modelo anterior. Esta versión no se ha probado en calidad ni compatibilidad. Un archivo mayor puede necesitar más memoria; no se garantizan mejoras.",
            "Restore model release|Restaurer une version|Ripristina versione|Modellversion wiederherstellen|Restaurar versión del modelo",
            "Model update available|Mise à jour disponible|Aggiornamento disponibile|Modellupdate verfügbar|Actualización disponible",
            "Model unchanged.|Modèle inchangé.|Modello invariato.|Modell unverändert.|Modelo sin cambios.",
            "Selected model release changed after hash verification. Review its results; see Model info for the exact revision.|Version modifiée après vérification du hash. Relisez les résultats ; la révision exacte figure dans Infos du modèle.|Versione cambiata dopo verifica dell’hash. Rivedi i risultati; la revisione esatta è in Info modello.|Modellversion nach Hashprüfung geändert. Ergebnisse prüfen; genaue Revision unter Modellinfo.|Versión cambiada tras verificar el hash. Revisa los resultados; la revisión exacta está en Info del modelo.",
            "Model operation cancelled. Active release unchanged.|Opération annulée. Version active inchangée.|Operazione annullata. Versione attiva invariata.|Vorgang abgebrochen. Aktive Version unverändert.|Operación cancelada. Versión activa sin cambios.",
            "Model operation failed; active release unchanged. |Échec de l’opération ; version active inchangée. |Operazione non riuscita; versione attiva invariata. |Vorgang fehlgeschlagen; aktive Version unverändert. |La operación falló; versión activa sin cambios. ",
            "Choose the target language above, then press Apply to translate the original text.|Choisissez la langue cible, puis Appliquer pour traduire l’original.|Scegli la lingua di destinazione, poi Applica per tradurre l’originale.|Zielsprache oben wählen und Anwenden drücken, um den Originaltext zu übersetzen.|Elige el idioma de destino y pulsa Aplicar para traducir el original.",
            "Initial setup…|Configuration…|Configurazione…|Einrichtung…|Configuración…",
            "Initial setup complete. Local AI is ready.|Configuration terminée. L’IA locale est prête.|Configurazione completata. L’IA locale è pronta.|Einrichtung abgeschlossen. Lokale KI ist bereit.|Configuración completada. La IA local está lista.",
            "Initial setup cancelled. You can retry.|Configuration annulée. Vous pouvez réessayer.|Configurazione annullata. Puoi riprovare.|Einrichtung abgebrochen. Erneuter Versuch möglich.|Configuración cancelada. Puedes volver a intentarlo.",
            "Initial setup needs a writable data folder. Move the portable folder to a writable location and retry.|La configuration exige un dossier accessible en écriture. Déplacez le dossier portable et réessayez.|Serve una cartella scrivibile. Sposta la cartella portatile in un percorso scrivibile e riprova.|Einrichtung benötigt einen beschreibbaren Datenordner. Portablen Ordner dorthin verschieben und erneut versuchen.|La configuración necesita una carpeta con permiso de escritura. Mueve la carpeta portable y vuelve a intentarlo.",
            "Initial setup failed. |Échec de la configuration. |Configurazione non riuscita. |Einrichtung fehlgeschlagen. |La configuración falló. ",
            "Initial setup failed. Check the connection and retry.|Échec de la configuration. Vérifiez la connexion et réessayez.|Configurazione non riuscita. Controlla la connessione e riprova.|Einrichtung fehlgeschlagen. Verbindung prüfen und erneut versuchen.|La configuración falló. Comprueba la conexión e inténtalo de nuevo.",
            "Original text changed. Generate a new preview before applying.|L’original a changé. Générez un nouvel aperçu avant d’appliquer.|L’originale è cambiato. Genera una nuova anteprima prima di applicare.|Originaltext geändert. Vor dem Anwenden neue Vorschau erstellen.|El original ha cambiado. Genera otra vista previa antes de aplicar.",
            "The result exceeds the input limit. Use Copy result instead; original text unchanged.|Le résultat dépasse la limite. Utilisez Copier le résultat ; original inchangé.|Il risultato supera il limite. Usa Copia risultato; originale invariato.|Ergebnis überschreitet Eingabelimit. Ergebnis kopieren verwenden; Original unverändert.|El resultado supera el límite. Usa Copiar resultado; el original no cambia.",
            "Result applied to the original text. Use Ctrl+Z in the input box to undo.|Résultat appliqué. Ctrl+Z dans la zone de saisie permet d’annuler.|Risultato applicato. Usa Ctrl+Z nel campo originale per annullare.|Ergebnis übernommen. Mit Strg+Z im Eingabefeld rückgängig machen.|Resultado aplicado. Usa Ctrl+Z en el cuadro original para deshacer.",
            "Result copied to the clipboard.|Résultat copié dans le presse-papiers.|Risultato copiato negli appunti.|Ergebnis in die Zwischenablage kopiert.|Resultado copiado al portapapeles.",
            "Clipboard is busy. Try Copy result again.|Presse-papiers occupé. Réessayez Copier le résultat.|Appunti occupati. Riprova Copia risultato.|Zwischenablage belegt. Ergebnis kopieren erneut versuchen.|El portapapeles está ocupado. Vuelve a intentar Copiar resultado.",
            "Cleared.|Effacé.|Cancellato.|Geleert.|Borrado.",
            "Large model download|Téléchargement d’un grand modèle|Download modello grande|Großes Modell herunterladen|Descarga de modelo grande",
            "Access denied. Choose a writable data location and retry.|Accès refusé. Choisissez un emplacement accessible en écriture et réessayez.|Accesso negato. Scegli un percorso scrivibile e riprova.|Zugriff verweigert. Beschreibbaren Speicherort wählen und erneut versuchen.|Acceso denegado. Elige una ubicación con permiso de escritura e inténtalo de nuevo.",
            "The network request failed. Check your connection and retry.|Échec de la requête réseau. Vérifiez la connexion et réessayez.|Richiesta di rete non riuscita. Controlla la connessione e riprova.|Netzwerkanfrage fehlgeschlagen. Verbindung prüfen und erneut versuchen.|La solicitud de red falló. Comprueba la conexión e inténtalo de nuevo.",
            "The operation could not be completed. Check the model, available space and permissions, then retry.|Impossible de terminer. Vérifiez le modèle, l’espace disponible et les autorisations, puis réessayez.|Impossibile completare. Controlla modello, spazio e permessi, poi riprova.|Vorgang nicht abgeschlossen. Modell, freien Speicher und Berechtigungen prüfen und erneut versuchen.|No se pudo completar. Comprueba el modelo, el espacio disponible y los permisos e inténtalo de nuevo.",
            "Language changed for this session. The preference could not be saved; check folder permissions.|Langue modifiée pour cette session. Préférence non enregistrée ; vérifiez les autorisations.|Lingua cambiata per questa sessione. Preferenza non salvata; controlla i permessi.|Sprache für diese Sitzung geändert. Einstellung nicht gespeichert; Ordnerberechtigungen prüfen.|Idioma cambiado para esta sesión. No se pudo guardar la preferencia; comprueba los permisos.",
            "Enter or paste some text first.|Saisissez ou collez d’abord du texte.|Prima inserisci o incolla del testo.|Zuerst Text eingeben oder einfügen.|Primero escribe o pega texto.",
            "Detecting source language and rewriting locally…|Détection de la langue et réécriture locale…|Rilevamento della lingua e riscrittura locale…|Ausgangssprache wird erkannt und Text lokal überarbeitet…|Detectando el idioma y reescribiendo localmente…",
            "Review meaning, dates and conditions before applying. AI can make mistakes.|Vérifiez le sens, les dates et les conditions avant d’appliquer. L’IA peut se tromper.|Verifica significato, date e condizioni prima di applicare. L’IA può sbagliare.|Bedeutung, Daten und Bedingungen vor dem Anwenden prüfen. KI kann Fehler machen.|Revisa el significado, las fechas y las condiciones antes de aplicar. La IA puede equivocarse.",
            "Cancelled. Original text unchanged.|Annulé. Texte original inchangé.|Annullato. Testo originale invariato.|Abgebrochen. Originaltext unverändert.|Cancelado. Texto original sin cambios.",
            "Cannot access local model files. Check folder permissions or use a writable portable location. Original text unchanged.|Accès aux fichiers du modèle impossible. Vérifiez les autorisations ou utilisez un emplacement portable accessible en écriture. Original inchangé.|Impossibile accedere ai file del modello. Controlla i permessi o usa un percorso portatile scrivibile. Originale invariato.|Kein Zugriff auf lokale Modelldateien. Ordnerberechtigungen prüfen oder beschreibbaren portablen Speicherort verwenden. Original unverändert.|No se puede acceder a los archivos del modelo. Comprueba los permisos o usa una ubicación portable con escritura. Original sin cambios.",
            "Download this experimental model? Existing models will be kept.|Télécharger ce modèle expérimental ? Les modèles existants seront conservés.|Scaricare questo modello sperimentale? I modelli esistenti saranno conservati.|Dieses experimentelle Modell herunterladen? Vorhandene Modelle bleiben erhalten.|¿Descargar este modelo experimental? Se conservarán los modelos existentes.",
            "Previous release: |Version précédente : |Versione precedente: |Vorherige Version: |Versión anterior: ",
            "Delete only this downloaded model?|Supprimer uniquement ce modèle téléchargé ?|Eliminare solo questo modello scaricato?|Nur dieses heruntergeladene Modell löschen?|¿Eliminar solo este modelo descargado?",
            "Revision: |Révision : |Revisione: |Revision: |Revisión: ",
            "Other models and your text will remain. Initial setup can download this same release again; internet is required.|Les autres modèles et votre texte seront conservés. Configuration peut retélécharger cette même version ; Internet est nécessaire.|Gli altri modelli e il testo restano. Configurazione può scaricare di nuovo questa versione; serve Internet.|Andere Modelle und Ihr Text bleiben erhalten. Einrichtung kann dieselbe Version erneut laden; Internet ist erforderlich.|Se conservan los demás modelos y tu texto. Configuración puede descargar la misma versión; requiere Internet.",
            "Current: {0}\\r\\nAvailable: {1}\\r\\nModel: {2}\\r\\nSize: {3:F2} GB\\r\\nSHA-256: {4}\\r\\n\\r\\n|Actuelle : {0}\\r\\nDisponible : {1}\\r\\nModèle : {2}\\r\\nTaille : {3:F2} Go\\r\\nSHA-256 : {4}\\r\\n\\r\\n|Attuale: {0}\\r\\nDisponibile: {1}\\r\\nModello: {2}\\r\\nDimensioni: {3:F2} GB\\r\\nSHA-256: {4}\\r\\n\\r\\n|Aktuell: {0}\\r\\nVerfügbar: {1}\\r\\nModell: {2}\\r\\nGröße: {3:F2} GB\\r\\nSHA-256: {4}\\r\\n\\r\\n|Actual: {0}\\r\\nDisponible: {1}\\r\\nModelo: {2}\\r\\nTamaño: {3:F2} GB\\r\\nSHA-256: {4}\\r\\n\\r\\n",
            "Check updates contacts this model's Hugging Face repository, without sending your text. It checks the same model and quantization only, not other model families. Downloads require confirmation; newer does not guarantee better or runtime-compatible. Reinstalling uses the selected release. Updates retain the previous file for rollback; older files still use disk space. Removing this model keeps other releases, models, runtime and your text.|Vérifier les mises à jour contacte le dépôt Hugging Face du modèle sans envoyer votre texte. Seuls ce modèle et cette quantification sont vérifiés. Les téléchargements exigent une confirmation ; une version récente ne garantit ni qualité ni compatibilité. La réinstallation utilise la version sélectionnée. Les mises à jour gardent le fichier précédent pour restauration ; ces fichiers occupent de l’espace. Supprimer ce modèle conserve les autres versions, modèles, le moteur et votre texte.|Controlla aggiornamenti contatta il repository Hugging Face senza inviare il testo. Verifica solo lo stesso modello e quantizzazione. I download richiedono conferma; una versione più recente non garantisce qualità o compatibilità. La reinstallazione usa la versione selezionata. Gli aggiornamenti conservano il file precedente per il ripristino; i file vecchi occupano spazio. Rimuovere questo modello mantiene altre versioni, modelli, motore e testo.|Updates prüfen kontaktiert das Hugging-Face-Repository, ohne Ihren Text zu senden. Nur dieses Modell und diese Quantisierung werden geprüft. Downloads erfordern Bestätigung; neuere Versionen garantieren keine bessere Qualität oder Laufzeitkompatibilität. Neuinstallation nutzt die gewählte Version. Updates behalten die vorherige Datei zur Wiederherstellung; alte Dateien belegen weiter Speicher. Entfernen dieses Modells behält andere Versionen, Modelle, Laufzeit und Ihren Text.|Buscar actualizaciones contacta con el repositorio Hugging Face sin enviar tu texto. Solo comprueba el mismo modelo y cuantización. Las descargas requieren confirmación; una versión nueva no garantiza calidad ni compatibilidad. La reinstalación usa la versión seleccionada. Se conserva el archivo anterior para restaurarlo; sigue ocupando espacio. Eliminar este modelo conserva otras versiones, modelos, motor y texto.",
            "Translation uses paragraph-aware blocks with at most 400 characters of adjacent source context per side, not whole-document memory. Only selected text is available when you select a passage.|La traduction utilise des blocs par paragraphes avec au plus 400 caractères de contexte source de chaque côté, sans mémoire du document entier. Si vous sélectionnez un passage, seul ce texte est disponible.|La traduzione usa blocchi per paragrafi con al massimo 400 caratteri di contesto originale per lato, non l’intero documento. Se selezioni un brano, è disponibile solo quel testo.|Die Übersetzung nutzt Absatzblöcke mit höchstens 400 Zeichen benachbartem Ausgangskontext je Seite, nicht das gesamte Dokument. Bei einer Auswahl steht nur der ausgewählte Text zur Verfügung.|La traducción usa bloques por párrafos con hasta 400 caracteres de contexto original a cada lado, sin memoria del documento completo. Si seleccionas un fragmento, solo se dispone de ese texto.",
            "A larger or updated model may improve quality, but this is not guaranteed. Review facts. A 5 GB model on a 6 GB GPU does not guarantee enough memory for context.|Un modèle plus grand ou mis à jour peut améliorer la qualité, sans garantie. Vérifiez les faits. Un modèle de 5 Go sur un GPU de 6 Go ne garantit pas assez de mémoire pour le contexte.|Un modello più grande o aggiornato può migliorare la qualità, senza garanzia. Verifica i fatti. Un modello di 5 GB su una GPU di 6 GB non garantisce memoria sufficiente per il contesto.|Ein größeres oder aktualisiertes Modell kann die Qualität verbessern, ohne Garantie. Fakten prüfen. Ein 5-GB-Modell auf einer 6-GB-GPU garantiert nicht genug Speicher für den Kontext.|Un modelo mayor o actualizado puede mejorar la calidad, sin garantía. Revisa los hechos. Un modelo de 5 GB en una GPU de 6 GB no garantiza memoria suficiente para el contexto.",
            "12–32 GB profiles have not been hardware- or quality-validated here and are never auto-selected.|Les profils 12–32 Go n’ont pas été validés ici pour le matériel ou la qualité et ne sont jamais sélectionnés automatiquement.|I profili da 12–32 GB non sono stati validati qui per hardware o qualità e non vengono mai selezionati automaticamente.|12–32-GB-Profile wurden hier nicht auf Hardware oder Qualität geprüft und werden nie automatisch gewählt.|Los perfiles de 12–32 GB no se han validado aquí en hardware ni calidad y nunca se seleccionan automáticamente.",

            "Report AI result|Signaler un résultat IA|Segnala risultato IA|KI-Ergebnis melden|Denunciar resultado IA", "Open the support page in your browser? Your original text and AI result are not sent automatically. Review any information before sharing it.|Ouvrir la page d’assistance dans votre navigateur ? Votre texte et le résultat IA ne sont pas envoyés automatiquement. Vérifiez les informations avant de les partager.|Aprire la pagina di assistenza nel browser? Il testo originale e il risultato IA non vengono inviati automaticamente. Controlla le informazioni prima di condividerle.|Supportseite im Browser öffnen? Originaltext und KI-Ergebnis werden nicht automatisch gesendet. Prüfen Sie alle Angaben vor dem Teilen.|¿Abrir la página de soporte en el navegador? Tu texto original y el resultado IA no se envían automáticamente. Revisa la información antes de compartirla.", "Could not open the browser. Visit https://rewriter-support.example/ai-text-rewriter/ for support.|Impossible d’ouvrir le navigateur. Assistance : https://rewriter-support.example/ai-text-rewriter/|Impossibile aprire il browser. Assistenza: https://rewriter-support.example/ai-text-rewriter/|Browser konnte nicht geöffnet werden. Support: https://rewriter-support.example/ai-text-rewriter/|No se pudo abrir el navegador. Soporte: https://rewriter-support.example/ai-text-rewriter/",
            "Undo|Annuler|Annulla|Rückgängig|Deshacer", "Cut|Couper|Taglia|Ausschneiden|Cortar", "Copy|Copier|Copia|Kopieren|Copiar", "Paste|Coller|Incolla|Einfügen|Pegar", "Select all|Tout sélectionner|Seleziona tutto|Alles auswählen|Seleccionar todo"
        }.Select(row => row.TrimEnd('\r').Split('|')).ToDictionary(fields => fields[0].Replace("\\r\\n", "\r\n"), fields => fields.Skip(1).Select(value => value.Replace("\\r\\n", "\r\n")).ToArray());

    /// <summary>
    /// GetCultureInfo returns a cached, read-only culture, so repeated reads are cheap and callers
    /// cannot change it. Language always holds one of the codes in Codes, which are neutral culture
    /// names the platform recognizes.
    /// </summary>
    public static CultureInfo Culture => CultureInfo.GetCultureInfo(Language);
    /// <summary>
    /// Accepts only an exact, case-sensitive member of Codes. Anything else, including null, "FR"
    /// or "pt", falls back to "en". Setting CurrentUICulture affects the calling thread. Format
    /// passes Culture explicitly, so its number formatting does not depend on which thread runs it.
    /// </summary>
    public static void Select(string code) { Language = Codes.Contains(code) ? code : "en"; CultureInfo.CurrentUICulture = Culture; }
    /// <summary>
    /// IndexOf gives the position of the active code, and subtracting one maps it onto the
    /// translation array, which has no English slot. For "en" the index is -1, so the key is
    /// returned. For "de", IndexOf returns 3, so values[2], the German text, is returned. A key
    /// with no entry is returned unchanged in every language.
    /// </summary>
    public static string T(string key) { int index = Array.IndexOf(Codes, Language) - 1; return index < 0 || !Catalog.TryGetValue(key, out string[]? values) ? key : values[index]; }
    /// <summary>
    /// Translates first and then formats with the interface culture, so separators follow the
    /// chosen language. With "de", {1:F2} of 4.5 gives "4,50" and {0:N0} of 12000 gives "12.000".
    /// string.Format throws FormatException when a placeholder index is at or beyond the number of
    /// arguments, so each translation may use only the indexes its English key uses; extra
    /// arguments are ignored.
    /// </summary>
    public static string Format(string key, params object[] args) => string.Format(Culture, T(key), args);
    /// <summary>
    /// Turns an exception into display text by a fixed sequence of checks, and the first one that
    /// matches decides. Apart from UiException, a message reaches the user only if it is in the
    /// catalog. Any other exception text is replaced by one of three generic catalog messages,
    /// chosen by exception type.
    /// </summary>
    public static string Error(Exception error)
    {
        // The message of a UiException is returned as is and is not looked up, even when it equals
        // a catalog key.
        if (error is UiException) return error.Message;
        // An exception created with an English key as its message is shown in the active language.
        if (Catalog.ContainsKey(error.Message)) return T(error.Message);
        // A message that already equals a translation in any of the four languages is returned
        // unchanged. It is not converted, so a French message still shows in French while German
        // is active.
        if (Catalog.Values.Any(values => values.Contains(error.Message))) return error.Message;
        // The type checks come after the message checks. An access-denied exception whose message
        // is a catalog key or translation therefore shows that message instead of this generic
        // one.
        if (error is UnauthorizedAccessException) return T("Access denied. Choose a writable data location and retry.");
        // HttpRequestException is why System.Net.Http is imported. The is pattern also matches any
        // subclass.
        if (error is HttpRequestException) return T("The network request failed. Check your connection and retry.");
        // Fallback for every other exception type; the exception's own message text is not shown.
        return T("The operation could not be completed. Check the model, available space and permissions, then retry.");
    }

    /// <summary>
    /// Re-translates a string already on screen after the language changes, whether it holds the
    /// English key or a translation in any language. A key is translated directly. Otherwise the
    /// first entry met while enumerating Catalog that lists the text among its translations
    /// supplies the key. With German active, "Aide" maps back to "Help" and returns "Hilfe". Text
    /// with no match, such as user input or a format string with its values filled in, comes back
    /// unchanged.
    /// </summary>
    internal static string Refresh(string text)
    {
        // Checked first, so an English key whose text also appears as another entry's translation,
        // as with the Spanish experimental profile labels, still resolves to its own entry.
        if (Catalog.ContainsKey(text)) return T(text);
        // Scans every entry, so the cost grows with the size of the catalog. When two keys share a
        // translation in some language, the entry enumerated first supplies the key.
        foreach (KeyValuePair<string, string[]> item in Catalog)
            if (item.Value.Contains(text)) return T(item.Key);
        // Returning the input instead of null lets a caller assign the result straight back
        // without a check.
        return text;
    }

    /// <summary>
    /// Public, so code outside this class can add or replace entries after initialization; the
    /// change applies from the next call to T, Format, Error or Refresh. Indexer assignment
    /// overwrites an existing key where ToDictionary in BuildCatalog would throw.
    /// </summary>
    public static void Register(string english, string french, string italian, string german, string spanish)
    {
        // The array order must stay French, Italian, German, Spanish to match Codes[1] through
        // Codes[4], because T indexes it by position.
        Catalog[english] = [french, italian, german, spanish];
    }

    /// <summary>
    /// Registers model profile labels, the detail and hardware-requirement templates, and the
    /// messages for model release records and updates. Several entries are format strings meant for
    /// Format, and several end in a space. That trailing space is part of the key, so a lookup must
    /// include it, and every translation keeps it so that joined fragments stay separated.
    /// </summary>
    public static void RegisterModels()
    {
        // Profile labels are matched on their full text, including the middle dots and spacing.
        // Refresh can map a displayed label back to its key only if that text is unchanged.
        Register("Fast · 360M · CPU", "Rapide · 360M · CPU", "Veloce · 360M · CPU", "Schnell · 360M · CPU", "Rápido · 360M · CPU");
        Register("Balanced · 4B · 6 GB VRAM", "Équilibré · 4B · 6 Go VRAM", "Bilanciato · 4B · 6 GB VRAM", "Ausgewogen · 4B · 6 GB VRAM", "Equilibrado · 4B · 6 GB VRAM");
        Register("Quality · 4B Q8 · 8 GB VRAM", "Qualité · 4B Q8 · 8 Go VRAM", "Qualità · 4B Q8 · 8 GB VRAM", "Qualität · 4B Q8 · 8 GB VRAM", "Calidad · 4B Q8 · 8 GB VRAM");
        // Here the Spanish value is identical to the English key. Refresh checks keys first, so
        // the label still resolves to this entry.
        Register("8B Q6 · 12 GB VRAM · experimental", "8B Q6 · 12 Go VRAM · expérimental", "8B Q6 · 12 GB VRAM · sperimentale", "8B Q6 · 12 GB VRAM · experimentell", "8B Q6 · 12 GB VRAM · experimental");
        Register("14B Q6 · 16 GB VRAM · experimental", "14B Q6 · 16 Go VRAM · expérimental", "14B Q6 · 16 GB VRAM · sperimentale", "14B Q6 · 16 GB VRAM · experimentell", "14B Q6 · 16 GB VRAM · experimental");
        Register("32B Q4 · 24 GB VRAM · experimental", "32B Q4 · 24 Go VRAM · expérimental", "32B Q4 · 24 GB VRAM · sperimentale", "32B Q4 · 24 GB VRAM · experimentell", "32B Q4 · 24 GB VRAM · experimental");
        Register("32B Q6 · 32 GB VRAM · experimental", "32B Q6 · 32 Go VRAM · expérimental", "32B Q6 · 32 GB VRAM · sperimentale", "32B Q6 · 32 GB VRAM · experimentell", "32B Q6 · 32 GB VRAM · experimental");
        // Five placeholders, {0} to {4}, each on its own CRLF-separated line. Format must receive
        // at least five arguments or it throws FormatException.
        Register("Model / quantization: {0}\r\nRepository: {1}\r\nPinned release revision: {2}\r\nSHA-256: {3}\r\nSource: {4}", "Modèle / quantification : {0}\r\nDépôt : {1}\r\nRévision de version fixée : {2}\r\nSHA-256 : {3}\r\nSource : {4}", "Modello / quantizzazione: {0}\r\nRepository: {1}\r\nRevisione della versione fissata: {2}\r\nSHA-256: {3}\r\nOrigine: {4}", "Modell / Quantisierung: {0}\r\nRepository: {1}\r\nFestgelegte Versionsrevision: {2}\r\nSHA-256: {3}\r\nQuelle: {4}", "Modelo / cuantización: {0}\r\nRepositorio: {1}\r\nRevisión de versión fijada: {2}\r\nSHA-256: {3}\r\nOrigen: {4}");
        // With "fr", Format(key, name, 4.5, 6, 16) yields "name : téléchargement de 4,50 Go …",
        // because {1:F2} uses the culture's decimal separator. {2} and {3} use default formatting.
        // The token count is fixed text written per language, not a placeholder, so changing it
        // means editing all five strings.
        Register("{0}: {1:F2} GB download; target {2} GB VRAM, {3} GB system RAM. 4,096-token context. ", "{0} : téléchargement de {1:F2} Go ; configuration cible : {2} Go de VRAM, {3} Go de RAM système. Contexte de 4 096 tokens. ", "{0}: download di {1:F2} GB; configurazione prevista: {2} GB di VRAM, {3} GB di RAM di sistema. Contesto di 4.096 token. ", "{0}: {1:F2} GB Download; Zielkonfiguration: {2} GB VRAM, {3} GB Arbeitsspeicher. Kontext mit 4.096 Tokens. ", "{0}: descarga de {1:F2} GB; configuración prevista: {2} GB de VRAM, {3} GB de RAM del sistema. Contexto de 4096 tokens. ");
        // Ends in a space, like the detail template above, so it can be placed directly before the
        // next sentence.
        Register("Experimental: not tested on this GPU tier. ", "Expérimental : non testé sur cette catégorie de GPU. ", "Sperimentale: non testato su questa categoria di GPU. ", "Experimentell: auf dieser GPU-Klasse nicht getestet. ", "Experimental: no probado en esta categoría de GPU. ");
        Register("Model quality, language and available memory affect results. VRAM also holds context and runtime, not just weights. Always review facts.", "La qualité du modèle, la langue et la mémoire disponible influencent les résultats. La VRAM contient aussi le contexte et les données d’exécution, en plus des poids. Vérifiez toujours les faits.", "La qualità del modello, la lingua e la memoria disponibile influiscono sui risultati. La VRAM contiene anche il contesto e i dati di esecuzione, oltre ai pesi. Verifica sempre i fatti.", "Modellqualität, Sprache und verfügbarer Speicher beeinflussen die Ergebnisse. Der VRAM enthält auch Kontext und Laufzeitdaten, nicht nur Gewichte. Prüfen Sie immer die Fakten.", "La calidad del modelo, el idioma y la memoria disponible afectan a los resultados. La VRAM también almacena el contexto y los datos de ejecución, además de los pesos. Revisa siempre los hechos.");
        // Two placeholders in every language, VRAM first and system RAM second. Callers must pass
        // them in that order.
        Register("This experimental profile requires an NVIDIA GPU with {0} GB VRAM and {1} GB system RAM. Choose a smaller profile. Shared RAM is not dedicated VRAM.", "Ce profil expérimental nécessite un GPU NVIDIA avec {0} Go de VRAM et {1} Go de RAM système. Choisissez un profil plus petit. La RAM partagée n’est pas de la VRAM dédiée.", "Questo profilo sperimentale richiede una GPU NVIDIA con {0} GB di VRAM e {1} GB di RAM di sistema. Scegli un profilo più piccolo. La RAM condivisa non è VRAM dedicata.", "Dieses experimentelle Profil erfordert eine NVIDIA-GPU mit {0} GB VRAM und {1} GB Arbeitsspeicher. Wählen Sie ein kleineres Profil. Gemeinsamer RAM ist kein dedizierter VRAM.", "Este perfil experimental requiere una GPU NVIDIA con {0} GB de VRAM y {1} GB de RAM del sistema. Elige un perfil más pequeño. La RAM compartida no es VRAM dedicada.");
        // The release-record and update messages from here on suit Error. An exception created
        // with one of these exact English strings is shown translated, and one created with a
        // translation is shown as is.
        Register("Empty model release record.", "Le registre de version du modèle est vide.", "Il registro della versione del modello è vuoto.", "Der Modellversionseintrag ist leer.", "El registro de versión del modelo está vacío.");
        Register("Missing active model release.", "La version active du modèle est absente.", "La versione attiva del modello è mancante.", "Die aktive Modellversion fehlt.", "Falta la versión activa del modelo.");
        Register("Invalid model release record; restore it before using this profile.", "Le registre de version du modèle est invalide ; restaurez-le avant d’utiliser ce profil.", "Il registro della versione del modello non è valido; ripristinalo prima di usare questo profilo.", "Ungültiger Modellversionseintrag; stellen Sie ihn vor Verwendung dieses Profils wieder her.", "El registro de versión del modelo no es válido; restáuralo antes de usar este perfil.");
        Register("Invalid model revision, size or SHA-256.", "Révision, taille ou SHA-256 du modèle invalide.", "Revisione, dimensione o SHA-256 del modello non valido.", "Ungültige Modellrevision, Größe oder SHA-256.", "Revisión, tamaño o SHA-256 del modelo no válido.");
        Register("Invalid repository release metadata; no update selected.", "Les métadonnées de version du dépôt sont invalides ; aucune mise à jour sélectionnée.", "I metadati della versione nel repository non sono validi; nessun aggiornamento selezionato.", "Ungültige Versionsmetadaten des Repositorys; kein Update ausgewählt.", "Los metadatos de versión del repositorio no son válidos; no se ha seleccionado ninguna actualización.");
        Register("Repository did not provide release metadata.", "Le dépôt n’a pas fourni de métadonnées de version.", "Il repository non ha fornito i metadati della versione.", "Das Repository hat keine Versionsmetadaten bereitgestellt.", "El repositorio no ha proporcionado metadatos de versión.");
        Register("No verifiable SHA-256 and size for the same model file.", "Aucun SHA-256 et aucune taille vérifiables pour le même fichier de modèle.", "SHA-256 e dimensione verificabili non disponibili per lo stesso file del modello.", "Keine überprüfbare SHA-256 und Größe für dieselbe Modelldatei verfügbar.", "No hay un SHA-256 y un tamaño verificables para el mismo archivo de modelo.");
        Register("The same model and quantization are no longer listed. No replacement was selected.", "Le même modèle et la même quantification ne sont plus répertoriés. Aucun remplacement sélectionné.", "Lo stesso modello e la stessa quantizzazione non sono più elencati. Nessun sostituto selezionato.", "Dasselbe Modell mit derselben Quantisierung wird nicht mehr aufgeführt. Es wurde kein Ersatz ausgewählt.", "Ya no figuran el mismo modelo y cuantización. No se ha seleccionado ningún sustituto.");
        Register("Model update does not match the allowed repository and artifact.", "La mise à jour du modèle ne correspond pas au dépôt et au fichier autorisés.", "L’aggiornamento del modello non corrisponde al repository e al file consentiti.", "Das Modellupdate stimmt nicht mit dem zulässigen Repository und der Datei überein.", "La actualización del modelo no coincide con el repositorio y el archivo permitidos.");
        // The English text must match character for character wherever it is used as a message;
        // one changed word makes Error fall back to the generic message.
        Register("The downloaded model did not pass size and SHA-256 verification. Active model unchanged.", "Le modèle téléchargé n’a pas passé la vérification de taille et de SHA-256. Le modèle actif reste inchangé.", "Il modello scaricato non ha superato la verifica di dimensione e SHA-256. Il modello attivo è invariato.", "Das heruntergeladene Modell hat die Größen- und SHA-256-Prüfung nicht bestanden. Das aktive Modell bleibt unverändert.", "El modelo descargado no ha superado la verificación de tamaño y SHA-256. El modelo activo no ha cambiado.");
        Register("No previous model release is recorded.", "Aucune version précédente du modèle n’est enregistrée.", "Non è registrata alcuna versione precedente del modello.", "Es ist keine vorherige Modellversion verzeichnet.", "No hay registrada ninguna versión anterior del modelo.");
    }

    /// <summary>
    /// Registers hardware descriptions, model-management errors, runtime and engine errors,
    /// input-limit messages and the quality-check warnings. Most are plain sentences that T and
    /// Error look up by exact English text. A caller still using an older wording of a key gets its
    /// text back unchanged, in English.
    /// </summary>
    public static void RegisterServices()
    {
        // Plain fallback label; T handles it like any other key.
        Register("Unknown CPU", "Processeur inconnu", "Processore sconosciuto", "Unbekannter Prozessor", "Procesador desconocido");
        Register("Integrated or shared graphics", "Carte graphique intégrée ou partagée", "Grafica integrata o condivisa", "Integrierte oder gemeinsam genutzte Grafik", "Gráficos integrados o compartidos");
        // Three placeholders. {1:F1} prints memory with one decimal in the active culture, for
        // example 15.9 in English and 15,9 in French.
        Register("{0} • shared/system memory • {1:F1} GB RAM • {2}", "{0} • mémoire partagée/système • {1:F1} Go RAM • {2}", "{0} • memoria condivisa/di sistema • {1:F1} GB RAM • {2}", "{0} • gemeinsamer/Systemspeicher • {1:F1} GB RAM • {2}", "{0} • memoria compartida/del sistema • {1:F1} GB RAM • {2}");
        // Four placeholders, one more than the shared-memory variant, in the same order in every
        // language: name, VRAM, RAM, then the last field.
        Register("{0} • {1:F1} GB VRAM • {2:F1} GB RAM • {3}", "{0} • {1:F1} Go VRAM • {2:F1} Go RAM • {3}", "{0} • {1:F1} GB VRAM • {2:F1} GB RAM • {3}", "{0} • {1:F1} GB VRAM • {2:F1} GB RAM • {3}", "{0} • {1:F1} GB VRAM • {2:F1} GB RAM • {3}");
        Register("Install the current model with Initial setup before updating it.", "Installez le modèle actuel via la configuration initiale avant de le mettre à jour.", "Installa il modello attuale con la configurazione iniziale prima di aggiornarlo.", "Installieren Sie das aktuelle Modell vor dem Update über die Ersteinrichtung.", "Instale el modelo actual mediante la configuración inicial antes de actualizarlo.");
        Register("Unexpected model update source.", "Source de mise à jour du modèle inattendue.", "Origine dell'aggiornamento del modello inattesa.", "Unerwartete Quelle für das Modellupdate.", "Origen inesperado de la actualización del modelo.");
        Register("Not enough free disk space to download and verify the update while keeping the previous model.", "Espace disque insuffisant pour télécharger et vérifier la mise à jour tout en conservant le modèle précédent.", "Spazio su disco insufficiente per scaricare e verificare l'aggiornamento conservando il modello precedente.", "Nicht genügend Speicherplatz, um das Update herunterzuladen und zu prüfen und das vorherige Modell zu behalten.", "No hay espacio suficiente para descargar y verificar la actualización conservando el modelo anterior.");
        // Two separate path messages follow, one for a folder outside the expected location and
        // one for linked folders or files; each key is matched on its own exact wording.
        Register("Model path is outside the components folder.", "Le chemin du modèle est hors du dossier des composants.", "Il percorso del modello è esterno alla cartella dei componenti.", "Der Modellpfad liegt außerhalb des Komponentenordners.", "La ruta del modelo está fuera de la carpeta de componentes.");
        Register("Cannot remove a model through a linked folder. Manage that location manually.", "Impossible de supprimer un modèle via un dossier lié. Gérez cet emplacement manuellement.", "Impossibile rimuovere un modello tramite una cartella collegata. Gestisci questa posizione manualmente.", "Ein Modell kann nicht über einen verknüpften Ordner entfernt werden. Verwalten Sie diesen Speicherort manuell.", "No se puede eliminar un modelo a través de una carpeta vinculada. Gestione esa ubicación manualmente.");
        Register("Cannot remove a linked model file. Manage that file manually.", "Impossible de supprimer un fichier de modèle lié. Gérez ce fichier manuellement.", "Impossibile rimuovere un file di modello collegato. Gestisci il file manualmente.", "Eine verknüpfte Modelldatei kann nicht entfernt werden. Verwalten Sie diese Datei manuell.", "No se puede eliminar un archivo de modelo vinculado. Gestione ese archivo manualmente.");
        Register("Runtime extraction failed.", "Échec de l'extraction du moteur.", "Estrazione del motore non riuscita.", "Entpacken der Laufzeit fehlgeschlagen.", "Error al extraer el motor.");
        // Differs from the BuildCatalog row "Enter or paste some text first." by one word. Both
        // are separate keys, and a lookup must use the exact one.
        Register("Enter or paste text first.", "Saisissez ou collez d'abord du texte.", "Prima inserisci o incolla un testo.", "Geben Sie zuerst Text ein oder fügen Sie ihn ein.", "Primero escriba o pegue un texto.");
        // The limit appears inside each translation with that language's own digit grouping. It is
        // fixed text, not a placeholder, so changing the limit means editing all five strings.
        Register("Text is limited to 12,000 characters.", "Le texte est limité à 12 000 caractères.", "Il testo è limitato a 12.000 caratteri.", "Der Text ist auf 12.000 Zeichen begrenzt.", "El texto está limitado a 12.000 caracteres.");
        Register("Choose a supported target language.", "Choisissez une langue cible prise en charge.", "Scegli una lingua di destinazione supportata.", "Wählen Sie eine unterstützte Zielsprache.", "Elija un idioma de destino compatible.");
        // The arguments are spread over several lines only for length; each one is a single-line
        // string with no line break in the key.
        Register("Long input processed in blocks. Translation sees limited adjacent context, not the whole document. Check references and terminology.",
            "Le texte long est traité par blocs. La traduction utilise un contexte adjacent limité, pas le document entier. Vérifiez les références et la terminologie.",
            "Il testo lungo viene elaborato in blocchi. La traduzione usa un contesto adiacente limitato, non l'intero documento. Controlla riferimenti e terminologia.",
            "Lange Texte werden in Blöcken verarbeitet. Die Übersetzung nutzt nur begrenzten benachbarten Kontext, nicht das gesamte Dokument. Prüfen Sie Bezüge und Terminologie.",
            "Los textos largos se procesan por bloques. La traducción usa un contexto adyacente limitado, no todo el documento. Revise las referencias y la terminología.");
        // A separate key from the later warning that a quotation may have been omitted or changed.
        // The two differ in wording, and each is matched exactly.
        Register("The rewrite omitted a protected quotation. Original text is unchanged; please retry with a shorter passage.",
            "La réécriture a omis une citation protégée. Le texte original est intact ; réessayez avec un passage plus court.",
            "La riscrittura ha omesso una citazione protetta. Il testo originale è invariato; riprova con un brano più breve.",
            "Die Überarbeitung hat ein geschütztes Zitat ausgelassen. Der Originaltext ist unverändert; versuchen Sie es mit einem kürzeren Abschnitt erneut.",
            "La reescritura omitió una cita protegida. El original no ha cambiado; inténtelo con un fragmento más corto.");
        Register("Run Initial setup first.", "Exécutez d'abord la configuration initiale.", "Esegui prima la configurazione iniziale.", "Führen Sie zuerst die Ersteinrichtung aus.", "Ejecute primero la configuración inicial.");
        // Long key; the whole sentence, including the part about the original text, must match for
        // T or Error to translate it.
        Register("Local runtime integrity verification failed. Run Initial setup to repair components; your original text is unchanged.",
            "La vérification d'intégrité du moteur local a échoué. Exécutez la configuration initiale pour réparer les composants ; le texte original est intact.",
            "Verifica dell'integrità del motore locale non riuscita. Esegui la configurazione iniziale per riparare i componenti; il testo originale è invariato.",
            "Die Integritätsprüfung der lokalen Laufzeit ist fehlgeschlagen. Reparieren Sie die Komponenten über die Ersteinrichtung; Ihr Originaltext ist unverändert.",
            "Falló la verificación de integridad del motor local. Ejecute la configuración inicial para reparar los componentes; el original no ha cambiado.");
        // The engine-start messages that follow differ only in wording, so each must be looked up
        // by its exact text; similar wording does not make them interchangeable.
        Register("The local engine could not start. Check available memory and run Initial setup to repair components.", "Le moteur local n'a pas pu démarrer. Vérifiez la mémoire disponible et réparez les composants via la configuration initiale.", "Impossibile avviare il motore locale. Controlla la memoria disponibile e ripara i componenti con la configurazione iniziale.", "Die lokale Engine konnte nicht starten. Prüfen Sie den verfügbaren Speicher und reparieren Sie die Komponenten über die Ersteinrichtung.", "No se pudo iniciar el motor local. Compruebe la memoria disponible y repare los componentes mediante la configuración inicial.");
        Register("Local AI failed.", "Échec de l'IA locale.", "Errore dell'IA locale.", "Lokale KI fehlgeschlagen.", "Error de la IA local.");
        Register("The engine reached its output limit. Select a shorter passage and retry; no text has been replaced.", "Le moteur a atteint sa limite de sortie. Sélectionnez un passage plus court et réessayez ; aucun texte n'a été remplacé.", "Il motore ha raggiunto il limite di output. Seleziona un brano più breve e riprova; nessun testo è stato sostituito.", "Die Engine hat ihr Ausgabelimit erreicht. Wählen Sie einen kürzeren Abschnitt und versuchen Sie es erneut; es wurde kein Text ersetzt.", "El motor alcanzó su límite de salida. Seleccione un fragmento más corto e inténtelo de nuevo; no se ha reemplazado ningún texto.");
        Register("The local engine timed out. Try a shorter passage or a smaller model.", "Le délai du moteur local est dépassé. Essayez un passage plus court ou un modèle plus petit.", "Tempo scaduto per il motore locale. Prova un brano più breve o un modello più piccolo.", "Zeitüberschreitung der lokalen Engine. Versuchen Sie einen kürzeren Abschnitt oder ein kleineres Modell.", "Se agotó el tiempo del motor local. Pruebe con un fragmento más corto o un modelo más pequeño.");
        Register("Cannot start local AI.", "Impossible de démarrer l'IA locale.", "Impossibile avviare l'IA locale.", "Lokale KI kann nicht gestartet werden.", "No se puede iniciar la IA local.");
        Register("Cannot start the local engine. Run Initial setup to repair components and check Windows x64 compatibility.", "Impossible de démarrer le moteur local. Réparez les composants via la configuration initiale et vérifiez la compatibilité Windows x64.", "Impossibile avviare il motore locale. Ripara i componenti con la configurazione iniziale e verifica la compatibilità con Windows x64.", "Die lokale Engine kann nicht gestartet werden. Reparieren Sie die Komponenten über die Ersteinrichtung und prüfen Sie die Kompatibilität mit Windows x64.", "No se puede iniciar el motor local. Repare los componentes mediante la configuración inicial y compruebe la compatibilidad con Windows x64.");
        Register("Download server rejected ranged setup download.", "Le serveur a refusé le téléchargement de l'installation par segments.", "Il server ha rifiutato il download dell'installazione in segmenti.", "Der Server hat den segmentierten Download der Einrichtung abgelehnt.", "El servidor rechazó la descarga por segmentos de la instalación.");
        Register("Integrity verification failed.", "Échec de la vérification d'intégrité.", "Verifica dell'integrità non riuscita.", "Integritätsprüfung fehlgeschlagen.", "Falló la verificación de integridad.");
        // One of two keys for a failed retry: this one covers an invalid result, the next one an
        // empty result. Both state that the original is unchanged.
        Register("The local AI could not produce a valid result after retrying. Original text is unchanged. Try a shorter passage or review the selected model.",
            "L'IA locale n'a pas produit de résultat valide après une nouvelle tentative. Le texte original est intact. Essayez un passage plus court ou vérifiez le modèle sélectionné.",
            "L'IA locale non ha prodotto un risultato valido dopo un nuovo tentativo. Il testo originale è invariato. Prova un brano più breve o verifica il modello selezionato.",
            "Die lokale KI konnte auch nach einem erneuten Versuch kein gültiges Ergebnis erzeugen. Der Originaltext ist unverändert. Versuchen Sie einen kürzeren Abschnitt oder prüfen Sie das gewählte Modell.",
            "La IA local no pudo producir un resultado válido tras reintentarlo. El original no ha cambiado. Pruebe un fragmento más corto o revise el modelo seleccionado.");
        Register("The local AI returned no text after retrying. Original text is unchanged. Try a shorter passage or review the selected model.",
            "L'IA locale n'a renvoyé aucun texte après une nouvelle tentative. Le texte original est intact. Essayez un passage plus court ou vérifiez le modèle sélectionné.",
            "L'IA locale non ha restituito testo dopo un nuovo tentativo. Il testo originale è invariato. Prova un brano più breve o verifica il modello selezionato.",
            "Die lokale KI hat auch nach einem erneuten Versuch keinen Text ausgegeben. Der Originaltext ist unverändert. Versuchen Sie einen kürzeren Abschnitt oder prüfen Sie das gewählte Modell.",
            "La IA local no devolvió texto tras reintentarlo. El original no ha cambiado. Pruebe un fragmento más corto o revise el modelo seleccionado.");
        // The quality-check warnings from here on share a closing sentence but are separate keys.
        // Refresh tells them apart because each full sentence is unique in every language.
        Register("The AI returned an added wrapper. Review the output independently before applying it.",
            "L'IA a ajouté un habillage au texte. Vérifiez le résultat de manière indépendante avant de l'appliquer.",
            "L'IA ha aggiunto elementi intorno al testo. Verifica il risultato in modo indipendente prima di applicarlo.",
            "Die KI hat den Text mit zusätzlichen Zeichen umschlossen. Prüfen Sie die Ausgabe unabhängig, bevor Sie sie übernehmen.",
            "La IA añadió elementos alrededor del texto. Revise el resultado de forma independiente antes de aplicarlo.");
        Register("The AI may not have performed the requested edit. Review the output independently before applying it.", "L'IA n'a peut-être pas effectué la modification demandée. Vérifiez le résultat de manière indépendante avant de l'appliquer.", "L'IA potrebbe non aver eseguito la modifica richiesta. Verifica il risultato in modo indipendente prima di applicarlo.", "Die KI hat die gewünschte Bearbeitung möglicherweise nicht ausgeführt. Prüfen Sie die Ausgabe unabhängig, bevor Sie sie übernehmen.", "Puede que la IA no haya realizado el cambio solicitado. Revise el resultado de forma independiente antes de aplicarlo.");
        Register("The summary may not be concise. Review the output independently before applying it.", "Le résumé n'est peut-être pas concis. Vérifiez le résultat de manière indépendante avant de l'appliquer.", "Il riepilogo potrebbe non essere conciso. Verifica il risultato in modo indipendente prima di applicarlo.", "Die Zusammenfassung ist möglicherweise nicht knapp genug. Prüfen Sie die Ausgabe unabhängig, bevor Sie sie übernehmen.", "Puede que el resumen no sea conciso. Revise el resultado de forma independiente antes de aplicarlo.");
        // The only warning here that points the user to another source instead of the original.
        // Its translations keep that meaning, so a mapped-back warning still says the same thing.
        Register("The output may be in a different language than requested. Verify it with another source before applying it.",
            "Le résultat est peut-être dans une autre langue que celle demandée. Vérifiez-le à l'aide d'une autre source avant de l'appliquer.",
            "Il risultato potrebbe essere in una lingua diversa da quella richiesta. Verificalo con un'altra fonte prima di applicarlo.",
            "Die Ausgabe ist möglicherweise in einer anderen als der gewünschten Sprache. Prüfen Sie sie anhand einer anderen Quelle, bevor Sie sie übernehmen.",
            "El resultado puede estar en un idioma distinto del solicitado. Verifíquelo con otra fuente antes de aplicarlo.");
        // Last entry registered by RegisterServices. RegisterModels and then RegisterAdvisory run
        // after it, so either could still replace it if they used the same key.
        Register("The AI may have omitted or changed a protected quotation. Compare it with the original before applying it.",
            "L'IA a peut-être omis ou modifié une citation protégée. Comparez le résultat à l'original avant de l'appliquer.",
            "L'IA potrebbe aver omesso o modificato una citazione protetta. Confronta il risultato con l'originale prima di applicarlo.",
            "Die KI hat möglicherweise ein geschütztes Zitat ausgelassen oder verändert. Vergleichen Sie die Ausgabe vor dem Übernehmen mit dem Original.",
            "Puede que la IA haya omitido o modificado una cita protegida. Compare el resultado con el original antes de aplicarlo.");
    }
}
