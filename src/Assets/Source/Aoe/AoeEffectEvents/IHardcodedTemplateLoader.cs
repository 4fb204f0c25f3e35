using System.Collections.Generic;
using UnityEngine;

namespace Constants
{
    // An area effect template written in code: its effects, size, life time and whether it tracks units.
    public interface IHardcodedTemplateLoader
    {
        void AddEffects(List<Aoe.Effect> effects, AoeOptions<Aoe.TemplateOption> templateOptions);

        Vector2 GetHalfSize();

        System.TimeSpan GetLifeTime();

        Aoe.Template GetTemplate();

        bool IsTrakingUnits();
    }
}
