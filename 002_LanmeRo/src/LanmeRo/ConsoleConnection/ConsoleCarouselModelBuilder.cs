/*
 * Turns console carousel JSON into a CarouselModel of rows, items and actions. First,
 * InjectActionCommands walks every row and item and fills each item's action commands from its row
 * and item position. The builders then read those commands back through
 * JSONParseHelper.GetActionCommand, so the injection must run before the actions are built. Every
 * row and item gets a listener holding its indexes, so focus changes can be reported to the
 * console by position.
 */
using System.Collections.Generic;
using LanmeRo.Carousel;
using LanmeRo.Misc;
using LightJSON;

namespace LanmeRo.ConsoleConnection
{
	public class ConsoleCarouselModelBuilder
	{
		public CarouselModel BuildModel(JSON sourceJSON)
		{
			sourceJSON = InjectActionCommands(sourceJSON);

			CarouselModel model = new CarouselModel();

			model.HasVisibleActions = JSONParseHelper.HasVisibleActions(sourceJSON);
			// True when the field is true or missing; only an explicit false disables the
			// carousel. By contrast, BuildItemModel treats a missing item isEnabled as false.
			model.IsEnabled = sourceJSON.GetFieldAsBool("isEnabled", false) || !sourceJSON.HasField("isEnabled");
			var rowSources = sourceJSON.GetFieldAsArray("rows");
			for(int i = 0; i < rowSources.Count; i++)
			{
				var row = BuildRowModel(rowSources[i], i);
				row.RowListener = new ConsoleRowActivityListener(i);
				model.Rows.Add(row);
			}

			return model;
		}

		/// <summary>
		/// Changes the given JSON through FillActionsCommand and returns that same object. The
		/// counters use the same row and item order as BuildModel and BuildRowModel, so the
		/// injected indexes match the listeners' indexes.
		/// </summary>
		private JSON InjectActionCommands(JSON carousel)
		{
			int rowIndex = 0;
			int itemIndex = 0;

			JSON rows = carousel.GetField("rows");
			if (rows != null)
			{
				foreach (JSON row in rows.Elements)
				{
					var items = row.GetField("items").Elements;
					// Item numbering restarts at zero for each row; for example, the third item of
					// the second row is filled as row 1, item 2.
					itemIndex = 0;
					foreach (JSON item in items)
					{
						JSONParseHelper.FillActionsCommand(item, rowIndex, itemIndex);
						itemIndex++;
					}
					rowIndex++;
				}
			}

			return carousel;
		}

		private RowModel BuildRowModel(JSON rowSource, int currentRowIndex)
		{
			RowModel model = new RowModel();
			// Row and action titles have their markers removed, but item titles are used as
			// received.
			model.Title = StringProcessor.removeMarkers(rowSource.GetFieldAsString("title", string.Empty));

			List<JSON> itemSources = rowSource.GetFieldAsArray("items");
			for(int i = 0; i < itemSources.Count; i++)
			{
				ItemModel itemModel = BuildItemModel(itemSources[i]);
				itemModel.ItemListener = new ConsoleItemActivityListener(currentRowIndex, i);
				model.Items.Add(itemModel);
			}

			return model;
		}

		private ItemModel BuildItemModel(JSON itemSource)
		{
			ItemModel model = new ItemModel();
			model.Title = itemSource.GetFieldAsString("title", string.Empty);
			model.ImageURI = itemSource.GetFieldAsString("image", string.Empty);
			model.IsEnabled = itemSource.GetFieldAsBool("isEnabled", false);
			model.IsLocked = itemSource.GetFieldAsBool("isLocked", false);

			List<JSON> actionSources = itemSource.GetFieldAsArray("actions");
			for(int i = 0; i < actionSources.Count; i++)
			{
				var actionModel = BuildActionModel(actionSources[i]);
				model.Actions.Add(actionModel);
			}

			return model;
		}

		private ActionModel BuildActionModel(JSON actionSource)
		{
			ActionModel model = new ActionModel();
			model.Title = StringProcessor.removeMarkers(actionSource.GetFieldAsString("title", string.Empty));
			JSON command = JSONParseHelper.GetActionCommand(actionSource);
			model.ActionListener = new ConsoleActionActivityListener(command);

			return model;
		}
	}
}
