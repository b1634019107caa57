/*
 * Supplies localized message strings and collects MSBuild error messages. Messages lazily creates
 * one ResourceManager for the named resource set in its own assembly. Each string property looks
 * up its key using the culture held in Culture, so setting Culture affects later lookups.
 * ErrorLogger, once Initialize has hooked an event source, appends the text of each raised build
 * error to the list returned by Errors.
 */
namespace App.Cameras {


    using global::System;
    using global::System.ComponentModel;
    using global::System.Diagnostics;
    using global::System.Resources;
    using global::Microsoft.Build.Framework;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal sealed class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until Culture is set, in which case GetString uses the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Built only while the field is null; later calls reuse the cached manager.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MileNia.GaltaRa.Resources", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string DeviceResetFailed {
            get {
                // GetString returns null when the key is absent for this culture and its
                // fallbacks.
                return ResourceManager.GetString("DeviceResetFailed", resourceCulture);
            }
        }
        
        internal static string GraphicsDeviceLost {
            get {
                return ResourceManager.GetString("GraphicsDeviceLost", resourceCulture);
            }
        }
    }
    
    
    internal sealed class ErrorLogger : ILogger {
        
        private string parameters;
        
        /// <summary>
        /// Errors returns this same list rather than a copy, so callers see errors added later.
        /// </summary>
        private global::System.Collections.Generic.List<string> errors = new global::System.Collections.Generic.List<string>();
        
        private LoggerVerbosity verbosity = LoggerVerbosity.Normal;
        
        public void Initialize(IEventSource eventSource) {
            // With a null event source nothing is hooked and Errors stays empty.
            if ((null != eventSource)) {
                eventSource.ErrorRaised += this.OnError;
            }
        }
        
        public void Shutdown() {
        }
        
        private void OnError(object sender, BuildErrorEventArgs e) {
            // Only the message text is kept; other details in the event args are dropped.
            errors.Add(e.Message);
        }
        
        public global::System.Collections.Generic.List<string> Errors {
            get {
                return errors;
            }
        }
        
        string ILogger.Parameters {
            get {
                return parameters;
            }
            set {
                parameters = value;
            }
        }
        
        LoggerVerbosity ILogger.Verbosity {
            get {
                return verbosity;
            }
            set {
                verbosity = value;
            }
        }
    }
    
}
