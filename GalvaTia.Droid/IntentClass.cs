/*
 * Holds one table entry of broadcast actions, extra key names and optional numeric settings for a
 * scanner type; a null numeric field means that extra is not sent.
 */
using System;

namespace GalvaTia.Droid
{
    class IntentClass
    {
        public String BASENAME;
        public String SOURCE_TAG;
        public String INTENT_CATEGORY;
        public String INTENT_REGISTER_SCAN;
        public String INTENT_START_SCAN;
        public String INTENT_STOP_SCAN;
        public String DATA_STRING_TAG1;
        public String DATA_STRING_TAG2;
        public String INTENT_CONFIG_SCAN;
        public String LABEL_TYPE_TAG;
        public String SCAN_STATE;
        public int? SCAN_TIMEOUT;
        public int? EXTRA_SCAN_MODE;
        public int? EXTRA_SCAN_NOTY_SND;
    }
}
