// A ReactiveProperty of BigDouble, as UniRx's IntReactiveProperty is one of int.
using UniRx;

namespace Big
{
    public class BigDoubleReactiveProperty : ReactiveProperty<BigDouble>
    {
        public BigDoubleReactiveProperty(BigDouble initialValue) : base(initialValue) { }
    }
}
