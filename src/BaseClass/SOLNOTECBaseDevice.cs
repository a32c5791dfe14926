/*
 * The devices' base: a name, a URL and a console callback.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECBaseDevice
    {
        public string Name, URL;
        public Action<string> onConsole;
    }
}
