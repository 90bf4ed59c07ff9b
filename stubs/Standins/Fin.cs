// Stand-in for the static Fin class of LanguageExt v5 (Fin.Succ, Fin.Fail), which the served
// LanguageExt.Core 4.4.9 lacks; it hands on to 4.4.9's Fin<A>.
using LanguageExt.Common;

namespace LanguageExt;

public static class Fin
{
    public static Fin<A> Succ<A>(A value) => Fin<A>.Succ(value);

    public static Fin<A> Fail<A>(Error error) => Fin<A>.Fail(error);
}
