// Stand-in for Heathen's tools namespace (HeathenEngineering.Tools): UI_MysticPotPanel names it in
// a using directive but calls nothing in it; a namespace of another assembly is only seen through a
// type in it, so its application data holds it.
namespace HeathenEngineering.Tools
{
    public static class ApplicationData
    {
    }
}
