/*
 * Shared lookup strings for a home feature location, tag category identifiers and tag browser
 * names.
 */
namespace SlamCmsDemo.Data
{
  public static class Constants
  {
    public static class FeatureLocations
    {
      public static readonly string Home = "home";
    }

    public static class TagCategories
    {
      /// <summary>
      /// Category identifiers are kept as numeric text and compared as strings, not integers.
      /// </summary>
      public static readonly string Topic = "1";
      public static readonly string Type = "2";
      public static readonly string Location = "8";
    }

    public static class TagBrowsers
    {
      public static readonly string KnowledgeCenter = "KnowledgeCenter";
      public static readonly string CalendarList = "CalendarList";
    }
  }
}
