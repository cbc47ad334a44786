using Xamarin.Forms;

// The routing effects of this part are resolved as "welrevan.<EffectName>"; the platform effects
// export their names inside this group.
[assembly: ResolutionGroupName("welrevan")]
