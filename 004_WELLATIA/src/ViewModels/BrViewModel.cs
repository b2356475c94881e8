/*
 * Holds one display row built from a name, a count and an optional capacity, turning them into
 * strings and two visibility flags for binding. The constructor derives everything once. Later
 * property sets only store the value and raise change notification, so they never recompute C or
 * the visibility flags. A static name table supplies C when no capacity is passed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Common.WPF;
using WELLATIA.Helpers;

namespace WELLATIA.ViewModels
{
    public class BrViewModel:BaseViewModel
    {
        public BrViewModel(string name, int count, double capacity = -1)
        {
            Count = count.ToString();
            Name = name;
            // A capacity of -1, the default, marks "not given" and is tested with a tolerance. In
            // that case a name found in the table supplies C, so a name mapped to 80 yields "80".
            // Otherwise the capacity is formatted with ToSpecifiedString.
            C = Math.Abs(capacity + 1) < 0.0001 && BrCapacityDictionary.ContainsKey(name) ? BrCapacityDictionary[name].ToString() : capacity.ToSpecifiedString();
            CountVisible = count == 0 ? Visibility.Hidden : Visibility.Visible;
            // Hidden keeps the count's layout space. The whole row collapses only when the count
            // is 0 and no capacity was passed.
            IsVisible = count == 0 && Math.Abs(capacity+1) < 0.0001 ? Visibility.Collapsed : Visibility.Visible;

        }

        private string _name;
        private string _c;
        private string _count;
        private Visibility _isVisible;
        private Visibility _countVisible;


        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(()=>Name);
            }
        }

        public string C
        {
            get => _c;
            set
            {
                _c = value;
                OnPropertyChanged(()=>C);
            }
        }

        public string Count
        {
            get => _count;
            set
            {
                _count = value;
                OnPropertyChanged(()=>Count);
            }
        }

        public Visibility IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(()=>IsVisible);
            }
        }

        public Visibility CountVisible
        {
            get => _countVisible;
            set
            {
                _countVisible = value;
                OnPropertyChanged(() => CountVisible);
            }
        }

        /// <summary>
        /// Keys must match the name exactly under the default string comparison, or the constructor
        /// falls back to formatting the capacity argument.
        /// </summary>
        public static Dictionary<string,int> BrCapacityDictionary = new Dictionary<string, int>
        {
            { "БР12 2х12 с АКБ 2х7", 14 },
            { "БР12 2х12", 24 },
            { "БР12 2х17", 34 },
            { "БР12 2х40 с АКБ 2х26", 52 },
            { "БР12 2х40", 80 },
            { "БР24 2х12 с АКБ 2х7", 14 },
            { "БР24 2х12", 24 },
            { "БР24 2х17", 34 },
        };
    }
}
