/*
 * Data shapes for a reply listing card readers, where each reader has a message and a certificate
 * list with its own message.
 */
namespace Ixdalor.Signature.Forms.Api
{
  public class ResponseFromSCard
  {
      public string message = null;
      /// <summary>
      /// The arrays start empty while the other reference fields start null.
      /// </summary>
      public CardReader[] cardreaders = new CardReader[] { };
  }

  public class CardReader
  {
      public string name = null;
      public string message = null;
      public Certificates certificates = null;
  }

  public class Certificates
  {
      public string message = null;
      public string[] certifies = new string[] { };
  }

}
