namespace Detect.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Detect.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string ControllerFwInfoSource {
            get {
                return ResourceManager.GetString("ControllerFwInfoSource", resourceCulture);
            }
        }
        
        internal static string DeviceFwInfo {
            get {
                return ResourceManager.GetString("DeviceFwInfo", resourceCulture);
            }
        }
        
        internal static string DeviceImageValidator {
            get {
                return ResourceManager.GetString("DeviceImageValidator", resourceCulture);
            }
        }
        
        internal static string Exceptions {
            get {
                return ResourceManager.GetString("Exceptions", resourceCulture);
            }
        }
        
        internal static string FileFwInfoSource {
            get {
                return ResourceManager.GetString("FileFwInfoSource", resourceCulture);
            }
        }
        
        internal static string FlashProgress {
            get {
                return ResourceManager.GetString("FlashProgress", resourceCulture);
            }
        }
        
        internal static string FwInfo {
            get {
                return ResourceManager.GetString("FwInfo", resourceCulture);
            }
        }
        
        internal static string FwInfoSource {
            get {
                return ResourceManager.GetString("FwInfoSource", resourceCulture);
            }
        }
        
        internal static string FWUpdateAPI {
            get {
                return ResourceManager.GetString("FWUpdateAPI", resourceCulture);
            }
        }
        
        internal static string HostFwInfo {
            get {
                return ResourceManager.GetString("HostFwInfo", resourceCulture);
            }
        }
        
        internal static string HostImageValidator {
            get {
                return ResourceManager.GetString("HostImageValidator", resourceCulture);
            }
        }
        
        internal static string ImageValidator {
            get {
                return ResourceManager.GetString("ImageValidator", resourceCulture);
            }
        }
        
        internal static string Resources2 {
            get {
                return ResourceManager.GetString("Resources", resourceCulture);
            }
        }
        
        internal static string Resources_Designer {
            get {
                return ResourceManager.GetString("Resources_Designer", resourceCulture);
            }
        }
        
        internal static string SdkTbtBase {
            get {
                return ResourceManager.GetString("SdkTbtBase", resourceCulture);
            }
        }
        
        internal static byte[] SdkTbtBase_cs {
            get {
                object obj = ResourceManager.GetObject("SdkTbtBase_cs", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string SdkTbtController {
            get {
                return ResourceManager.GetString("SdkTbtController", resourceCulture);
            }
        }
        
        internal static byte[] SdkTbtController_cs {
            get {
                object obj = ResourceManager.GetObject("SdkTbtController_cs", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string SdkTbtDevice {
            get {
                return ResourceManager.GetString("SdkTbtDevice", resourceCulture);
            }
        }
        
        internal static string Utilities {
            get {
                return ResourceManager.GetString("Utilities", resourceCulture);
            }
        }
        
        internal static byte[] Utilities_cs {
            get {
                object obj = ResourceManager.GetObject("Utilities_cs", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
