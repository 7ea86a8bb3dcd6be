/*
 * Queries the smart-card readers and reports, for each reader, a status message and the
 * certificate entries read from the card. obtainCertsOnSmartCards opens a context, lists the
 * readers and builds one CardReader entry per reader. It reads certificates only when a reader
 * reports a changed state with a card present and the card type supports signing.
 * isSmartCardAndDevice is a quicker check that stops at the first reader with a card present.
 * isCertOnSmartCard looks for a subject in the result of that full scan.
 */
using Ixdalor.Signature.Forms.Api;
using IXDALOR.Signature.WindScardWrapper;
using System;
using System.Linq;

namespace Ixdalor.Signature.Forms.Wrappers
{
    public class SCardWrapper
    {
       public static ResponseFromSCard obtainCertsOnSmartCards()
        {
            ResponseFromSCard rsp = new ResponseFromSCard();
            WScWrapper wrapper = new WScWrapper();
            // A context must be obtained before readers can be listed or queried.
            wrapper.ObtainContext();
            var cardsreaders = wrapper.ObtainCardsReaders();
            
            if (cardsreaders != null && cardsreaders.Length > 0)
            {

                foreach (String cardreader in cardsreaders)
                {
                    // The array grows by one for each reader, so rsp.cardreaders must already be a
                    // non-null array, which may be empty. The newest entry is then always at
                    // Length - 1.
                    Array.Resize(ref rsp.cardreaders, rsp.cardreaders.Length + 1);
                    rsp.cardreaders[rsp.cardreaders.Length - 1] = new CardReader();
                    rsp.cardreaders[rsp.cardreaders.Length - 1].name = cardreader;
                    StateOfReader state = wrapper.ObtainStateOfReader(cardreader);
                    // A reader is examined only when its changed bit is set; otherwise it gets the
                    // 0x00101 message.
                    if ((state.EventState&WinscardHelper.SCARD_STATE_CHANGED) != 0)
                    {
                        if ((state.EventState & WinscardHelper.SCARD_STATE_PRESENT) != 0)
                        {
                            KnownCardsState knwstate = KnownCardsProviders.EvaluateCardState(state);
                            rsp.cardreaders[rsp.cardreaders.Length - 1].message =KnownCardsProviders.TranslateKnownCardStateToString(knwstate);
                            if (knwstate == KnownCardsState.CIPHERSIGNCARDPRESENT ||
                                knwstate == KnownCardsState.SIGCARDPRESENT)
                            {
                                // Up to 7 reads are tried. After each failed read the count drops:
                                // the waits are 500 ms at 6, 5 and 4, then 3000 ms at 3, 2, 1 and
                                // 0. That makes 13.5 s in the worst case. A success sets count to
                                // -1, which ends the loop and skips the failure block.
                                int count = 7;
                                do
                                {
                                    var certifies = wrapper.ReadCertificatesOnCard(cardreader, knwstate);
                                    if (certifies.Length > 0)
                                    {
                                        // A new Certificates object replaces any earlier one, and
                                        // the entries read from the card are stored in it.
                                        rsp.cardreaders[rsp.cardreaders.Length - 1].certificates = new Certificates();
                                        rsp.cardreaders[rsp.cardreaders.Length - 1].certificates.certifies = certifies;
                                        count = -1;
                                    }
                                    else
                                    {
                                        count--;
                                        if (count <= 3)
                                            System.Threading.Thread.Sleep(3000);
                                        else
                                            System.Threading.Thread.Sleep(500);
                                    }
                                } while (count > 0);
                                //en caso de no poder leer los certificados tras varios reintentos devolvemos emsaje de error
                                // de lectura para ese certificado.
                                if (count == 0)
                                {
                                    // The count is exactly 0 only when all 7 reads returned
                                    // nothing.
                                    rsp.cardreaders[rsp.cardreaders.Length - 1].certificates = new Certificates();
                                    rsp.cardreaders[rsp.cardreaders.Length - 1].certificates.message = "En esta tarjeta no se han podido leer los certificados. ";
                                }
                            }
                        }
                        else if ((state.EventState & WinscardHelper.SCARD_STATE_EMPTY) != 0)
                            rsp.cardreaders[rsp.cardreaders.Length - 1].message = "0x00104.No hay tarjeta en el lector.";
                        else if ((state.EventState & WinscardHelper.SCARD_STATE_INUSE) != 0)
                            rsp.cardreaders[rsp.cardreaders.Length - 1].message = "0x00103.La tarjeta esta siendo usada en estos momentos. Espere antes de volver a intentarlo.";
                        else rsp.cardreaders[rsp.cardreaders.Length - 1].message = "0x00102.Estado desconocido:"+state.EventState.ToString() ;
                    }
                    else rsp.cardreaders[rsp.cardreaders.Length - 1].message = "0x00101.Estado no adecuado para leer los certificados.";
                }
            }
            else rsp.message = "0x00100. No se ha encontrado ningun certificado en soporte físico.";
            // A reader whose card is not a signing card keeps only the message from the card-state
            // translation, with a null certificates field.
            return rsp;
        }

        /// <summary>
        /// En ciertas ocasiones no se quiere realizar toda la investigación de la tarjeta de firma
        /// electrónica para saber si hay un dispositivo simplemente se quiere comprobar.
        /// </summary>
        /// <returns></returns>
        public static bool isSmartCardAndDevice()
        {
            // Same reader scan as obtainCertsOnSmartCards, but without reading any certificates or
            // retrying.
            WScWrapper wrapper = new WScWrapper();
            wrapper.ObtainContext();
            var cardsreaders = wrapper.ObtainCardsReaders();
            if (cardsreaders != null && cardsreaders.Length > 0)
            {

                foreach (String cardreader in cardsreaders)
                {
                   
                    StateOfReader state = wrapper.ObtainStateOfReader(cardreader);
                    if ((state.EventState & WinscardHelper.SCARD_STATE_CHANGED) != 0)
                    {
                        if ((state.EventState & WinscardHelper.SCARD_STATE_PRESENT) != 0)
                        {
                            // The changed and present bits are both required, just as
                            // obtainCertsOnSmartCards requires them before it reads a card.
                            return true;                        
                        }                       
                    }
                }
            }
            return false;
        }

        public static bool isCertOnSmartCard(string subject)
        {
            // This runs the full scan, including the retry waits, for every reader.
            ResponseFromSCard rsp = SCardWrapper.obtainCertsOnSmartCards();
            return isCertOnSmartCard(subject, rsp);
        }

        public static bool isCertOnSmartCard(string subject, ResponseFromSCard rsp)
        {
            foreach (CardReader cr in rsp.cardreaders)
            {
               // Readers whose certificates could not be read have a certificates object with a
               // message but no entries; readers never read have null here.
               if (cr.certificates!=null)
                {
                    foreach (string sub in cr.certificates.certifies)
                    {
                        // The match succeeds when the given subject contains a card entry as a
                        // substring. An exact match of the two strings is not required.
                        if (subject.Contains(sub)) return true;
                    }
                }
            }
            return false;
        }
    }


    }
