/*
 * Returns a fixed build-date string, which AboutDlg shows.
 */
namespace nrf24l01ec
{
 public class BuildDate
 {
  const string buildDate = "3 March, 2006";

       public BuildDate()
       {

       }

       public string GetDate()
       {
           return buildDate;
       }
 }
}
