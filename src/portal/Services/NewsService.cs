/*
 * Serves news items from the database as DTOs and keeps each item's thumbnail in file storage in
 * step with its row. Reads use no-tracking queries ordered newest first, and single-item reads
 * hide inactive items. Create and update upload the thumbnail to one fixed storage folder, ask for
 * a public share link, and save both the storage path and the link on the entity. Delete removes
 * the stored file, if it exists, before removing the row, and ToggleActiveAsync flips IsActive and
 * reports success as a bool.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Helpers;
using portal.Models;
namespace portal.Services
{
    public class NewsService : BaseService<News, NewsDTO, NewsCreateDTO, NewsUpdateDTO>, INewsService
    {

        /// <summary>
        /// File storage is used for thumbnail upload, public sharing, existence checks and
        /// deletion.
        /// </summary>
        private readonly IFileStorageService _fileStorage;

        public NewsService(
            ApplicationDbContext context,
            IFileStorageService fileStorage,
            IMapper mapper,
            ILogger<NewsService> logger) : base(context, mapper, logger)
        {
            _fileStorage = fileStorage;
        }

        public async Task<PagedResult<NewsDTO>> GetPagedAsync(NewsQuery q)
        {
            var page = q.Page < 1 ? 1 : q.Page;
            // For example, a PageSize of 0 gives 10, 250 is capped to 100, and 20 stays 20, while
            // a Page of 0 or less becomes 1.
            var pageSize = q.PageSize <= 0 ? 10 : Math.Min(q.PageSize, 100);


            // Each filter is optional, and a null IsActive or Type leaves that filter off, so both
            // active and inactive items can be returned.
            var query = _dbSet.AsNoTracking();
            if (q.IsActive.HasValue)
                query = query.Where(p => p.IsActive == q.IsActive.Value);
            if (q.Type.HasValue)
                query = query.Where(p => p.Type == q.Type.Value);

            // The total is counted on the filtered query before paging, so TotalItems covers every
            // match and not just this page.
            var total = await query.CountAsync();
            // For example, page 3 with pageSize 20 skips 40 rows and takes rows 41 to 60 of the
            // newest-first list.
            var items = await query
                .OrderByDescending(p => p.CreatedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync();

            return new PagedResult<NewsDTO>
            {
                Items = _mapper.Map<IEnumerable<NewsDTO>>(items),
                Page = page,
                PageSize = pageSize,
                TotalItems = total
            };
        }

        public override async Task<IEnumerable<NewsDTO>> GetAllAsync()
        {
            // Unlike GetByIdAsync, this returns inactive items too, unpaged.
            var entities = await _dbSet.AsNoTracking().OrderByDescending(p => p.CreatedAt)
                .ToListAsync();

            return _mapper.Map<IEnumerable<NewsDTO>>(entities);
        }

        public override async Task<NewsDTO?> GetByIdAsync(int id)
        {
            var entity = await _dbSet.AsNoTracking().FirstOrDefaultAsync(p => p.Id == id);

            // An inactive item is reported the same way as a missing one, as null.
            if (entity != null && !entity.IsActive)
            {
                return null;
            }

            return entity == null ? null : _mapper.Map<NewsDTO>(entity);
        }

        public override async Task<NewsDTO> CreateAsync(NewsCreateDTO dto)
        {

            // A missing or empty thumbnail throws before anything is uploaded or saved.
            if (dto.Thumbnail == null || dto.Thumbnail.Length == 0)
                throw new ArgumentException("Image url is required");

            var ext = Path.GetExtension(dto.Thumbnail.FileName);
            // The file name is the slug of Title_vi, a unique suffix and the uploaded file's extension.
            var filename = $"{Utils.ToSlug(dto.Title_vi)}-{Guid.NewGuid():N}{ext}";

            using var fileStream = dto.Thumbnail.OpenReadStream();

            // Every thumbnail goes into this one folder, which UpdateAsync also uses.
            var path = $"6_KHOI_TAI_CHINH_KE_TOAN/01_MARKETING/05_Tin_Tuc_Bai_Viet/{filename}";

            await _fileStorage.UploadAsync(fileStream, path);

            // Generate public link for the uploaded file
            var publicShareUrl = await _fileStorage.CreatePublicShareAsync(path);

            // Without a link, the exception stops the method before any row is added.
            if (string.IsNullOrWhiteSpace(publicShareUrl))
            {
                throw new Exception("Failed to create public share link for uploaded file.");
            }

            var entity = _mapper.Map<News>(dto);
            entity.Image_url = path;                    // Storage path to file
            entity.Image_public_url = publicShareUrl;   // Public link

            // The row is added only after upload and sharing succeed, so a row saved here has both
            // Image_url and Image_public_url.
            _dbSet.Add(entity);
            await _context.SaveChangesAsync();

            return _mapper.Map<NewsDTO>(entity);
        }

        public override async Task<bool> DeleteAsync(int id)
        {
            // FindAsync returns a tracked entity, so Remove and SaveChangesAsync delete it; an
            // unknown id returns false without touching storage.
            var entity = await _dbSet.FindAsync(id);
            if (entity == null)
                return false;

            bool isExist = await _fileStorage.AreExists([entity.Image_url]);
            if (isExist)
            {
                await _fileStorage.DeleteAsync(entity.Image_url);
            }

            _dbSet.Remove(entity);
            await _context.SaveChangesAsync();

            return true;
        }
        public override async Task<NewsDTO?> UpdateAsync(int id, NewsUpdateDTO dto)
        {
            // The entity is tracked, so the mapped fields and any new image fields are written by
            // SaveChangesAsync.
            var entity = await _dbSet.FirstOrDefaultAsync(p => p.Id == id);

            if (entity is null)
            {
                return null;
            }
            _mapper.Map(dto, entity);

            // Without a new non-empty thumbnail, the stored path and link stay as they are.
            if (dto.Thumbnail != null && dto.Thumbnail.Length > 0)
            {
                var ext = Path.GetExtension(dto.Thumbnail.FileName);
                // The name comes from the updated title and a unique suffix.
                var filename = $"{Utils.ToSlug(dto.Title_vi)}-{Guid.NewGuid():N}{ext}";

                using var stream = dto.Thumbnail.OpenReadStream();
                var path = $"6_KHOI_TAI_CHINH_KE_TOAN/01_MARKETING/05_Tin_Tuc_Bai_Viet/{filename}";

                await _fileStorage.UploadAsync(stream, path);

                // Generate public link
                var publicShareUrl = await _fileStorage.CreatePublicShareAsync(path);

                if (string.IsNullOrWhiteSpace(publicShareUrl))
                {
                    throw new Exception("Failed to create public share link for uploaded file.");
                }

                if (!string.IsNullOrEmpty(entity.Image_url))
                {
                    // The old image goes only once the new one is shared. A failure to delete it
                    // is ignored.
                    try { await _fileStorage.DeleteAsync(entity.Image_url); } catch { }
                }

                entity.Image_url = path;
                entity.Image_public_url = publicShareUrl;
            }
            
            // Save changes
            await _context.SaveChangesAsync();

            return _mapper.Map<NewsDTO>(entity);   
        }

        public async Task<bool> ToggleActiveAsync(int id)
        {
            try
            {
                // A missing id throws here and is caught below, so it returns false like any other
                // failure.
                var categoryNews = await _dbSet.FirstOrDefaultAsync(n => n.Id == id) ?? throw new Exception("News not found.");

                categoryNews.IsActive = !categoryNews.IsActive;

                await _context.SaveChangesAsync();

                return true;
            }
            catch
            {
                // Any exception, including a failed save, gives false instead of propagating.
                return false;
            }
        }
    }
}
