/*
 * Serializable wrapper whose only state is the list of parameter strings handed to its
 * constructor.
 */
using System.Collections.Generic;

[System.Serializable]
public class CustomScript
{
    public List<string> paramlist;
    public CustomScript(List<string> paramlist) => this.paramlist = paramlist;
}
