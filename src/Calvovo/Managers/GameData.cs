/*
 * Plain holder for a list of comment strings, with no behaviour.
 */
using System.Collections.Generic;

namespace Calvovo.Managers
{
  public class GameData
  {
    public GameData(){}

    public List<string> commentArr { get; set;}
            
  }
}
