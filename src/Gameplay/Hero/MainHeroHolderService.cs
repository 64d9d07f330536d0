/*
 * Holds the current main hero and raises HeroChanged only when the reference actually changes:
 * with the new hero, or with null on Clear. SetHero rejects null, so Clear is the only way to
 * empty it. Dispose clears and notifies first, then drops all subscribers.
 */
using System;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    public class MainHeroHolderService : IDisposable
    {
        public event Action<Hero> HeroChanged;

        public Hero Hero { get; private set; }
        public bool HasHero => Hero != null;

        public void SetHero(Hero hero)
        {
            if (hero == null)
                throw new ArgumentNullException(nameof(hero));

            if (ReferenceEquals(Hero, hero))
                return;

            Hero = hero;
            HeroChanged?.Invoke(Hero);
        }

        public void Clear()
        {
            if (Hero == null)
                return;

            Hero = null;
            HeroChanged?.Invoke(null);
        }

        public void Dispose()
        {
            Clear();
            HeroChanged = null;
        }
    }
}
