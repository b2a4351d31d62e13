/*
 * Two values choosing whether a search moves next or previous.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public enum SearchDirection { Next, Previous }
}
