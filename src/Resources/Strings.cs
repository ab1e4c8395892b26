namespace Cad.PlugIns.IfcExport.Resources {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        
        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created lazily when first used; without locking, concurrent first
                // access can create more than one instance, but all of them are equivalent.
                if (object.ReferenceEquals(_resourceManager, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cad.PlugIns.IfcExport.Resources.Strings", typeof(Strings).Assembly);
                    _resourceManager = temp;
                }
                return _resourceManager;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenlookups, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return _resourceCulture;
            }
            set {
                // A null culture means lookups use the current thread's UI culture.
                _resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 44DCD036-30E3-4000-86AF-BE8ABFAB1986 ähnelt.
        /// </summary>
        internal static string guidIFCExport {
            get {
                // This Guid string is parsed with new Guid in IfcExport.Initialize, so a
                // translated resource must keep a valid Guid format.
                return ResourceManager.GetString("guidIFCExport", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die B36A75B7-C150-4CA9-8E0D-E76319B30685 ähnelt.
        /// </summary>
        internal static string guidIFCExportWizardTool {
            get {
                // This value is also parsed as a Guid and must not be changed by localization.
                return ResourceManager.GetString("guidIFCExportWizardTool", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stapelexport... ähnelt.
        /// </summary>
        internal static string mnuBatchExport {
            get {
                return ResourceManager.GetString("mnuBatchExport", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IFC-Export... ähnelt.
        /// </summary>
        internal static string mnuFileExport {
            get {
                return ResourceManager.GetString("mnuFileExport", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Im Plan existieren keine Objekte! ähnelt.
        /// </summary>
        internal static string msgNoContent {
            get {
                return ResourceManager.GetString("msgNoContent", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kein Schreibfilter vorhanden! ähnelt.
        /// </summary>
        internal static string msgNoWriter {
            get {
                return ResourceManager.GetString("msgNoWriter", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 3D ähnelt.
        /// </summary>
        internal static string str3DConstructions {
            get {
                return ResourceManager.GetString("str3DConstructions", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Assistenten ähnelt.
        /// </summary>
        internal static string strAssistants {
            get {
                return ResourceManager.GetString("strAssistants", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Achtung! ähnelt.
        /// </summary>
        internal static string strAttention {
            get {
                return ResourceManager.GetString("strAttention", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die bearers ähnelt.
        /// </summary>
        internal static string strBearers {
            get {
                return ResourceManager.GetString("strBearers", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ceilings ähnelt.
        /// </summary>
        internal static string strCeiling {
            get {
                return ResourceManager.GetString("strCeiling", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dormers ähnelt.
        /// </summary>
        internal static string strDormers {
            get {
                return ResourceManager.GetString("strDormers", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export beendet ähnelt.
        /// </summary>
        internal static string strExportFinished {
            get {
                return ResourceManager.GetString("strExportFinished", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Floors ähnelt.
        /// </summary>
        internal static string strFloors {
            get {
                return ResourceManager.GetString("strFloors", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mibero_Assistenten.htm ähnelt.
        /// </summary>
        internal static string strHelpFile {
            get {
                // The host resolves this file name into the path that decides whether the help
                // menu entry appears.
                return ResourceManager.GetString("strHelpFile", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ifc Export Daten ähnelt.
        /// </summary>
        internal static string strIfcExportData {
            get {
                return ResourceManager.GetString("strIfcExportData", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Alle ungültigen Zeichen aus den Layernamen wurden entfernt!
        ///
        ///Einige Programme konnten die Datei nicht lesen (z.B. Autodesk Navisworks).
        ///Verwenden Sie dabei bitte den Standard-Ifc-Import.
        /// ähnelt.
        /// </summary>
        internal static string strIfcFileDescription {
            get {
                return ResourceManager.GetString("strIfcFileDescription", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Openings ähnelt.
        /// </summary>
        internal static string strOpening {
            get {
                return ResourceManager.GetString("strOpening", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gestrichelt ähnelt.
        /// </summary>
        internal static string strPenStyleDash {
            get {
                return ResourceManager.GetString("strPenStyleDash", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gestrichelt/Punkt ähnelt.
        /// </summary>
        internal static string strPenStyleDashDot {
            get {
                return ResourceManager.GetString("strPenStyleDashDot", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Gestrichelt/Punkt/Punkt ähnelt.
        /// </summary>
        internal static string strPenStyleDashDotDot {
            get {
                return ResourceManager.GetString("strPenStyleDashDotDot", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Punktiert ähnelt.
        /// </summary>
        internal static string strPenStyleDot {
            get {
                return ResourceManager.GetString("strPenStyleDot", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge für den Herausgeber des PlugIns.
        /// </summary>
        internal static string strPluginAuthor {
            get {
                return ResourceManager.GetString("strPluginAuthor", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die This plug-in is used for exporting .ifc file. ähnelt.
        /// </summary>
        internal static string strPlugInDescription {
            get {
                return ResourceManager.GetString("strPlugInDescription", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IFCExport ähnelt.
        /// </summary>
        internal static string strPlugInName {
            get {
                return ResourceManager.GetString("strPlugInName", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export ähnelt.
        /// </summary>
        internal static string strRibbonText {
            get {
                return ResourceManager.GetString("strRibbonText", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Roof ähnelt.
        /// </summary>
        internal static string strRoof {
            get {
                return ResourceManager.GetString("strRoof", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rooms ähnelt.
        /// </summary>
        internal static string strRooms {
            get {
                return ResourceManager.GetString("strRooms", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stairs ähnelt.
        /// </summary>
        internal static string strStairs {
            get {
                return ResourceManager.GetString("strStairs", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die IFC-Export starten ähnelt.
        /// </summary>
        internal static string strStartIFCExport {
            get {
                return ResourceManager.GetString("strStartIFCExport", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Supports ähnelt.
        /// </summary>
        internal static string strSupports {
            get {
                return ResourceManager.GetString("strSupports", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Surfaces ähnelt.
        /// </summary>
        internal static string strSurfaces {
            get {
                return ResourceManager.GetString("strSurfaces", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Walls ähnelt.
        /// </summary>
        internal static string strWalls {
            get {
                return ResourceManager.GetString("strWalls", _resourceCulture);
            }
        }
    }
}
