/*
 * A named, ordered list of run configurations. It can add a default run under a unique name and
 * remove runs by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SynoLio
{
  public class RunList : List<IModelRunConfig>
  {
    public RunList(String name)
    {
      Name = name;
    }
    public String Name { get; set; }

    public IModelRunConfig AddDefaultConfig()
    {
      // Starts at Count + 1 and counts up past names already taken. For example, with Run 1 and
      // Run 3 present it tries Run 3, then picks Run 4.
      int ii = Count + 1;
      string newName = string.Format("Run {0}", ii);

      while (this.Any(rc => rc.Name == newName))
      {
        ++ii;
        newName = string.Format("Run {0}", ii);
      }

      var newRunConfig = new ModelRunConfig() 
        {
          Name = newName
        };
      Add(newRunConfig); 
      return newRunConfig;
    }

    public IModelRunConfig Remove(String name)
    {
      // Only the first run with that name is removed; null is returned when none matches.
      var itemRemoved = this.FirstOrDefault(rc => rc.Name == name);
      if (itemRemoved != null)
      {
        Remove(itemRemoved);
      }

      return itemRemoved;
    }

    public override string ToString()
    {
      string plural = ((Count == 1) ? "config" : "configs");
      return String.Format("{0} : \"{1}\" ({2} run {3})", GetType().Name, Name, Count, plural);
    }

  }
}
