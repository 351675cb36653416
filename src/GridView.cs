using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// Lays out one tile per item in rows of MaxColumns. A tile is made by ItemTemplate's
    /// constructor from the item; tapping it runs Command with the item.
    /// </summary>
    public class GridView : Grid
    {
        public int MaxColumns { get; set; } = 3;
        public double TileHeight { get; set; } = 100;
        public Type ItemTemplate { get; set; }
        public ICommand Command { get; set; }

        /// <summary>
        /// Replaces all tiles.
        /// </summary>
        public async Task BuildTiles<T>(IEnumerable<T> items)
        {
            Children.Clear();
            RowDefinitions.Clear();
            foreach (var item in items)
            {
                await AddTile(item);
            }
        }

        public Task AddTile<T>(T item)
        {
            while (ColumnDefinitions.Count < MaxColumns)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            var index = Children.Count;
            if (index / MaxColumns >= RowDefinitions.Count)
            {
                RowDefinitions.Add(new RowDefinition { Height = TileHeight });
            }

            var tile = (View)Activator.CreateInstance(ItemTemplate, item);
            tile.GestureRecognizers.Add(new TapGestureRecognizer { Command = Command, CommandParameter = item });
            Children.Add(tile, index % MaxColumns, index / MaxColumns);
            return Task.CompletedTask;
        }
    }
}
