/*
 * One alarm's name, due time and whether it beeps or flashes, set once by the constructor and only
 * read afterwards through the getters.
 */
using System;

namespace Mem
{
    class MyAlaram
    {
        private bool sound, flash;
        private string name;
        private DateTime time;

        public MyAlaram(bool sound, bool flash, string name, DateTime time)
        {
            this.sound = sound;
            this.flash = flash;
            this.name = name;
            this.time = time;
        }

        public string GetName() { return name; }
        public bool GetSound() { return sound; }
        public bool GetFlash() { return flash; }
        public DateTime GetTime() { return time; }
    }
}
