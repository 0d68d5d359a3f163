/*
 * API response carrying one file; the field stays null until set.
 */
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
	public class FileGetResponse : BaseResponse
	{
		public File file;
	}
}
