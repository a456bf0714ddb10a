/*
 * Wraps a value together with its initial value, its previous value and two events. A processing
 * hook can rewrite a new value before it is stored. A change event fires only when the stored
 * value actually changes. VarBase exposes the same operations untyped, so variables of different
 * types can be handled together. Both events are created on first access.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GameCore
{
    public abstract class VarBase
    {
        public abstract object GetValue();
        public abstract void SetValue(object value);
        public abstract Type GetValueType();
        public abstract VarBase Clone();
        public abstract object GetInitialValue();
        public abstract void SetToInitial();
        public abstract void ClearEvents();
    }

    public class Var<T> : VarBase
    {
        public Var() { }

        public Var(T value)
        {
            this.value = value;
            this.initialValue = value;
        }

        public T valueField;
        public T initialValue;

        public virtual T value
        {
            get => valueField;
            set => SetValueField(value);
        }

        void SetValueField(T value, bool isInitial = false)
        {
            // While a reset from SetToInitial runs onChanged, isInitialChanging is true, so
            // listeners can tell resets apart from normal sets.
            isInitialChanging = isInitial;
            if(!isInitial)
            {
                if(_onProcessChange != null)
                {
                    // The processor gets the proposed value and the current one, and what it
                    // returns is what gets stored.
                    value = _onProcessChange.Invoke(value, this.valueField);
                }
            }
            // Equal values, judged by the default comparer, leave lastValue as it was and fire no
            // event.
            if(EqualityComparer<T>.Default.Equals(this.valueField, value))
                return;

            this.lastValue = this.valueField;
            this.valueField = value;
            _onChanged?.Invoke(value, lastValue);
            isInitialChanging = false;
        }

        public T lastValue { get; private set; }

        public bool isInitialChanging { get; private set; }

        AgsAction<T, T> _onChanged;

        public override object GetValue() => value;

        public override void SetValue(object value)
        {
            // The object is cast to T, so a value of another type throws an invalid cast
            // exception.
            SetValue((T)value);
        }

        public void SetValue(T value) => this.value = value;

        public override Type GetValueType() => typeof(T);

        /// <summary>
        /// The clone takes the current value as both its value and its initial value, and has no
        /// event handlers.
        /// </summary>
        public override VarBase Clone() => new Var<T>(value);

        public override void SetToInitial() => SetValueField(initialValue, true);

        public override object GetInitialValue() => initialValue;

        ProcessValueEvent<T, T> _onProcessChange;

        public AgsAction<T, T> onChanged => _onChanged ??= new();

        public ProcessValueEvent<T, T> onProcessChange => _onProcessChange ??= new();

        public override void ClearEvents()
        {
            _onChanged?.Clear();
            _onProcessChange?.Clear();
        }

        public static implicit operator T(Var<T> box)
        {
            // A null Var converts to default(T) instead of throwing.
            if(box == null)
                return default;

            return box.value;
        }

        public override string ToString()
        {
            return value?.ToString();
        }

        public delegate void ChangedEventDelegate(T value, T prevValue);

        public delegate void WillChangeEventDelegate(ref T value, T prevValue);
    }
}
