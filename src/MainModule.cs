/*
 * Book panel type that adds nothing to the inherited BookMainPanel.
 */
using PluginBase;

namespace Book25Module
{
    public class MainModule : BookMainPanel
    {
    }
}
