/*
 * Turns each user document into one Operator in the summary, except the account named Guest, which
 * is skipped after the manifest opens. Errors are logged with the file's trimmed path and
 * rethrown.
 */
using System;
using Brimeto.Ag.FarmModel.Extensions;

namespace Brimeto.Ag.FarmModel.TMX
{
	internal class TMXUserFile : TMXFile
    {
        #region Constructors

        public TMXUserFile(string fileName)
            : base(fileName)
        {
        }

        #endregion Constructors

        #region Overrides

        public override void Read(Summary summary)
        {
			try
			{
				using (TMXManifest manifest = OpenManifest())
				{
					//there is always a Guest account
					//he needs to always always always be skipped
					if (Name == "Guest")
						return;

					// UpdatedUTC falls back to the created value when modified is null, and
					// IsDeleted comes from the root attribute.
					var root = manifest.DocumentRoot;
					var user = new Operator(UUID)
					{
						Name = Name,
						Guid = UUID.ToGuid(),
						UpdatedUTC = (_xml.GetValue(root, "modified") ?? _xml.GetValue(root, "created")).ToDateTime(),
						IsDeleted = (root.Attribute("isDeleted")?.Value).ToBool(),
					};
					summary.Operators.Add(user);
				}
			}
			catch (Exception ex)
			{
				var idx = FileName.IndexOf("AgData", 0, StringComparison.InvariantCultureIgnoreCase);
				summary.LogMessages.Add(new LogMessage
				{
					FileName = idx >= 0 ? FileName.Substring(idx) : FileName,
					StatusCode = StatusCode.UnknownError,
					Exception = ex,
					Message = "There was an error processing the .agu file"
				});
				throw;
			}
		}

        #endregion Overrides
    }
}
