/*
 * Exposes the assembly's embedded images as typed Bitmap properties. Every property getter first
 * builds its resource name at run time by passing a scrambled literal and a seed to
 * Module.DecryptString. It then looks that name up through one shared ResourceManager, using the
 * culture held in Culture, and casts the result to Bitmap. The manager is created on first use, so
 * the first call to any image getter also creates the manager.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace BrateNix.NetBalancer.UIControls.Properties
{
    /// <summary>
    /// The attributes mark the class as tool-generated and tell the debugger to step over its
    /// members.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {

        /// <summary>
        /// Starts as null and is filled once by the ResourceManager getter, after which every image
        /// lookup reuses the same instance.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Stays null unless Culture is set, and ResourceManager.GetObject then falls back to the
        /// current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// The internal constructor is never used to create instances, because every member is
        /// static; the attribute only silences the analyzer warning about uncalled code.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The null test is not locked, so two threads hitting the first call together may
                // each build a manager; the last assignment wins.
                if ((object.ReferenceEquals(resourceMan, null)))
                {
                    // The base name of the resource file is itself decoded at run time with seed
                    // 13, and the manifest resources are read from this class's own assembly.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(Module.DecryptString("Âëèíąŕę¬ĂăØęćŔæę…’…ĺðÝ¤ä„", 13), typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Setting this changes the culture for every image getter that runs afterwards, since they
        /// all pass resourceCulture.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// The name is decoded again on each access; string.Intern in DecryptString makes repeated
        /// calls return one shared string instance.
        /// </summary>
        internal static System.Drawing.Bitmap adapters
        {
            get
            {
                // GetObject returns null when no resource has this name, and the cast below then
                // yields null rather than throwing.
                object obj = ResourceManager.GetObject(
                    Module.DecryptString("Ę¬ďíĄďŹŢŽ‡¨”„", 13), resourceCulture);
                // If the named resource exists but is not a Bitmap, this cast throws
                // InvalidCastException.
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap down_high
        {
            get
            {
                // Seeds differ from getter to getter, so the same scrambled characters would
                // decode to different names under another seed; literal and seed must be changed
                // together.
                object obj = ResourceManager.GetObject(Module.DecryptString("ËŞîíĂ´‹Ž‚Ąœ…¤ľäÄŠĄÄĺ", 10), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap down_ignore
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("†¸ŠÄÄ¨ľä÷§‘Ą°ľä²¬»„†ĚĹ–¤…äż", 0), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap down_limit
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("ăżÄÄœ›‹…żňÄÄĄľä¤…Ą»Ą…°­ň", 10), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap down_low
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("˜äŠÄÄĄľä­Ŕ´˘¤Ąö¬ŐˆŽ", 7), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap down_normal
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("ăżÄÄ»°¬•żňÄÄœ›‹…żňÄÄÄěżňń", 5), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap down_stop
        {
            get
            {
                // The call splits the literal and the culture argument over two lines; the lookup
                // works the same way as in the one-line getters.
                object obj = ResourceManager.GetObject(
                    Module.DecryptString("Ľä„‰ľšżðÄĄ˛¬»äż…Ą‚ÄŠĄżľ", 13), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap edit_severity
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("ąż¬Ążĺķ¬‹…¬ľéŐðÄĄżý", 8), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap exit
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("Ĺ́…ň›‹…¤Ă”ŽšËŞîí", 1), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap multi_down
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("”É”íóç˜łóíďôîńóÄŻ", 13), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap multi_up
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("€Ž„ď…˘çňá˘łŰý›˘úÚ", 8), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap online
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("ÄŞńľ›žżň˙…žřţ‰ţ", 9), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap question
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("ÁĽŕľŰ„ĹĄţêĄÜëý", 2), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap reset
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("——“Ł˘“˘›ňŮ˛ňÚŮŘ", 8), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap rule
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("…”Ť˘ň˘“ň˘òń”˘˙ŐŕôŐŔôÚň", 4), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap settings
        {
            get
            {
                // Seed 19 gives a starting key of 1955293428 for this name.
                object obj = ResourceManager.GetObject(Module.DecryptString("ÍÉżľÉÉľżÉÉłÉż®ÉľŹóż…ÉľŹ", 19), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap traffic_block
        {
            get
            {
                object obj = ResourceManager.GetObject(
                    Module.DecryptString("Äş²„ľ…ô÷…¤˛›Ă̆ř†ÜâŰ", 4), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap traffic_unblock
        {
            get
            {
                object obj = ResourceManager.GetObject(
                    Module.DecryptString("†¬Ĺň¬¨¬›ńŐ¨°ć¨·ŇĚžŇöžŰ", 10), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap up_high
        {
            get
            {
                object obj = ResourceManager.GetObject(
                    Module.DecryptString("§ĄÄÄœżľý…řú‰ţ‡ţ‡úřýƶĘ", 2), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap up_ignore
        {
            get
            {
                object obj = ResourceManager.GetObject(
                    Module.DecryptString("Ą¤ľ™ôÜĹ˙ňś…ĺôáňµŸ÷żž˛›‹š·ľ", 16), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap up_limit
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("Ą¤˛ÄˇŞżľňÄćřćřÄŮŠćřÄ", 8), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap up_low
        {
            get
            {
                object obj = ResourceManager.GetObject(Module.DecryptString("Ą¤»„ÄÄ­ľýćřïӞ۬ĘÚ", 6), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap up_normal
        {
            get
            {
                // This literal is far longer than the others, and it decodes to a correspondingly
                // longer resource name, since decoding keeps one output char per input char.
                object obj = ResourceManager.GetObject(
                    Module.DecryptString("Ƥ¤ľ³ľ…ÄćřÄ˛ľňÄżľÄżĄ­Ć÷ŔÄÄŮ’Śŕ…ő…ő…ő…ő…ő…ő…ő…ő…őĹ–Ą¬‡€µ¨ĄŮŹĚ", 16), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap up_stop
        {
            get
            {
                // This is the last image getter; like the others, it holds no cache of the Bitmap
                // and queries the manager each time.
                object obj = ResourceManager.GetObject(Module.DecryptString("Š…ÄćřÄ…ĄČĄŚĄö…˘ĄťŮÜŘÚ", 11), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
