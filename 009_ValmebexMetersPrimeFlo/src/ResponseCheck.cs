/*
 * Recognises labelled lines from the meter by matching them against one or more label spellings
 * per Response key, and on a match rewrites the caller's string to just the value part. StartsWith
 * matches at the start of the line and Contains matches anywhere in it. Both hand the matched
 * label to RemoveName, which strips the label, an optional unit and the colon that follows the
 * label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valmebex.Meters.PrimeFlo
{
    public static class ResponseCheck
    {


        public enum Response
        {
            DEVICE,
            MODE,
            DATE,
            DATA,
            TIME,
            PARRECORD,
            MEASPOINT,
            OUTERDIAMETER,
            WALLTHICKNESS,
            ROUGHNESS,
            PIPEMATERIAL,
            LINING,
            MEDIUM,
            MEDIUMTEMP,
            TRANSDUCERTYPE,
            SOUNDPATH,
            TRANSDISTANCE,
            DAMPING,
            FULLSCALEVAL,
            CURRENTLOOP,
            STORAGERATE,
            PHYSICALQUANT,
            UNITOFMEASURE,
            NUMBEROFVALUES,
            ENDOFTRANS
        }

        /// <summary>
        /// Each key lists the spellings a line may carry; list order matters because the first
        /// label found wins and is the one removed.
        /// </summary>
        private static Dictionary<Response, List<String>> 
            responses = new Dictionary<Response, List<String>>()
        {
            {Response.DEVICE , new List<String>(){"\\DEVICE"}},
            {Response.MODE,new List<String>(){"\\MODE"}},
            {Response.DATE, new List<String>(){"DATE"}},
            {Response.DATA , new List<String>(){"\\DATA"}},
            {Response.TIME , new List<String>(){"TIME", "HEURE" }},
            {Response.PARRECORD , new List<String>(){"par.record", "Jeu param?tres" }},
            {Response.MEASPOINT , new List<String>(){"Meas. Point No.", "Point de Mesure:"}},
            {Response.OUTERDIAMETER , new List<String>(){"Outer Diameter", "Diam?tre ext."}},
            {Response.WALLTHICKNESS , new List<String>(){"Wall Thickness", "Epaisseur paroi"}},
            {Response.ROUGHNESS , new List<String>(){"Roughness", "Rugosit?"}},
            {Response.PIPEMATERIAL , new List<String>(){"Pipe Material", "Mat?riau tuyau"}},
            {Response.LINING , new List<String>(){"Lining", "Rev?tement"}},
            {Response.MEDIUM , new List<String>(){"Medium", "Fluide"}},
            {Response.MEDIUMTEMP , new List<String>(){"Medium Temperat.", "Temp?rat. fluide"}},
            {Response.TRANSDUCERTYPE , new List<String>(){"Transducer Type","Type capteur"}},
            {Response.SOUNDPATH , new List<String>(){"Sound Path", "Trajet sonique"}},
            {Response.TRANSDISTANCE , new List<String>(){"Transd. Distance", "Ecart capteurs"}},
            {Response.DAMPING , new List<String>(){"Damping", "Amortissement"}},
            {Response.FULLSCALEVAL , new List<String>(){"Full-Scale Val.", "Limite sup plage"}},
            {Response.CURRENTLOOP , new List<String>(){"Current Loop", "Mode boucle cour"}},
            {Response.STORAGERATE , new List<String>(){"Storage Rate", "Taux d'enreg."}},
            {Response.PHYSICALQUANT , new List<String>(){"Physic. Quant.", "Grandeur mes."}},
            { Response.UNITOFMEASURE , new List<String>(){"Unit Of Measure", "Unit? de mesure"}},
            {Response.NUMBEROFVALUES , new List<String>(){"Numb.Of Meas.Val", "Nomb. Val. Mes."}},
            {Response.ENDOFTRANS , new List<String>(){"END OF TRANS", "FIN TRANSMISSION"}}
        };

        /// <summary>
        /// Compares case-insensitively with the invariant culture. The response is rewritten only
        /// when a label matches; otherwise it is left untouched and false is returned.
        /// </summary>
        public static Boolean StartsWith(Response responsecheck, ref String response)
        {
            List<String> responsevalues = new List<string>();
            Boolean blnmatch = false;

            if (responses.TryGetValue(responsecheck, out responsevalues))
            {


                foreach (String s in responsevalues)
                {
                    if (response.StartsWith(s, StringComparison.InvariantCultureIgnoreCase))
                    {
                        
                        response = RemoveName(s, response);
                        blnmatch = true;
                        break;
                    }
                }
            }

            return blnmatch;
        }

        public static Boolean Contains(Response responsecheck, ref String response)
        {
            return Contains(responsecheck, ref response, "");
        }

        /// <summary>
        /// Both sides are lowercased, so matching ignores case; removal is passed through to
        /// RemoveName to strip a unit such as "mm" from the value.
        /// </summary>
        public static Boolean Contains(Response responsecheck, ref String response, String removal)
        {
            List<String> responsevalues = new List<string>();
            Boolean blnmatch = false;

            if (responses.TryGetValue(responsecheck, out responsevalues))
            {


                foreach (String s in responsevalues)
                {

                    if (response.ToLower().Contains(s.ToLower()))
                    {
                        
                        
                     
                   
                        response = RemoveName(s, response,removal);
                        blnmatch = true;
                        break;
                    }

                }
               

            }
            return blnmatch;

        }


        private static String RemoveName(String strName, String strdata)
        {
            return RemoveName(strName, strdata, "");
        }

        /// <summary>
        /// Removes the label and trims, removes every occurrence of removal, then splits on ':'
        /// dropping empty parts and rejoins them with ':' and trimmed later parts. Example: "TIME :
        /// 01:02:03" gives " 01:02:03", keeping the leading space. A line that is only a label and
        /// colons gives an empty string.
        /// </summary>
        private static String RemoveName(String strName, String strdata, String removal)
        {

            String ret = strdata.Replace(strName, "").Trim();
            if (removal.Length > 0)
            {
                ret = ret.Replace(removal, "");
            }

            String[] split = ret.Split(new Char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length > 0)
            {
                String returntext = split[0];
                for (int i = 1; i < split.Length; i++)
                {
                    returntext = returntext + ":" + split[i].Trim();
                }

                return returntext;
            }
            else
            {
                return String.Empty;
            }

        }
    }
}
