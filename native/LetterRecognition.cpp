// LetterRecognition: the native library behind src/AlgorithmInstance.cs, written for this
// project on top of OpenCV (core, imgproc) and Tesseract. Images are Unity Color32 buffers
// (RGBA bytes, width*height pixels, row 0 = bottom row of the picture).
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>
#include <tesseract/baseapi.h>
#include <tesseract/resultiterator.h>

#include <algorithm>
#include <cmath>
#include <cstdlib>
#include <cstdint>
#include <cstring>
#include <memory>
#include <mutex>
#include <vector>

#define LR_EXPORT extern "C" __attribute__((visibility("default")))

namespace {

std::mutex g_mutex;                      // guards all state below
int g_flip = 0;                          // SetFilpImage
bool g_correct = false;                  // SetAffineCorrection flag
cv::Mat g_transform = cv::Mat::eye(3, 3, CV_64F);
int g_dstW = 0, g_dstH = 0;              // 0 = same size as the source
tesseract::TessBaseAPI* g_tess = nullptr;  // created once, reused
bool g_tessFailed = false;

// Wraps a caller-owned RGBA buffer without copying.
cv::Mat wrap(void* data, int w, int h) { return cv::Mat(h, w, CV_8UC4, data); }

// Lazily creates the Tesseract engine (eng, whitelist A-Z). Caller holds g_mutex.
tesseract::TessBaseAPI* tess() {
    if (!g_tess && !g_tessFailed) {
        auto api = new tesseract::TessBaseAPI();
        // nullptr: the default tessdata path, or $TESSDATA_PREFIX when set.
        if (api->Init(nullptr, "eng", tesseract::OEM_DEFAULT) != 0) {
            delete api;
            g_tessFailed = true;
            return nullptr;
        }
        api->SetVariable("tessedit_char_whitelist", "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
        g_tess = api;
        // Registered after Init so it runs before Tesseract's own static caches are torn
        // down. Skipped (leaked) if a worker thread is still inside an OCR call at exit.
        std::atexit([] {
            if (g_mutex.try_lock()) { delete g_tess; g_tess = nullptr; g_mutex.unlock(); }
        });
    }
    return g_tess;
}

// Turns the card (mask of the filled card shape `shape`, mask of card-coloured pixels `color`)
// into a tightly cropped black-on-white letter image, or an empty Mat if nothing is there.
cv::Mat letterImage(const cv::Mat& shape, const cv::Mat& color) {
    // Letter pixels: inside the card but not card-coloured. Erode the shape so the card's
    // own (blurry) outline does not count as ink.
    cv::Mat inner, ink;
    int e = std::max(2, std::min(shape.cols, shape.rows) / 25);
    cv::erode(shape, inner, cv::getStructuringElement(cv::MORPH_ELLIPSE, {2 * e + 1, 2 * e + 1}));
    cv::bitwise_and(inner, ~color, ink);
    cv::morphologyEx(ink, ink, cv::MORPH_OPEN, cv::getStructuringElement(cv::MORPH_RECT, {3, 3}));

    // Drop specks: keep components at least 10% the size of the largest one.
    cv::Mat labels, stats, centroids;
    int n = cv::connectedComponentsWithStats(ink, labels, stats, centroids, 8, CV_32S);
    int largest = 0;
    for (int i = 1; i < n; ++i) largest = std::max(largest, stats.at<int>(i, cv::CC_STAT_AREA));
    if (largest < 30) return {};
    cv::Mat keep = cv::Mat::zeros(ink.size(), CV_8U);
    for (int i = 1; i < n; ++i)
        if (stats.at<int>(i, cv::CC_STAT_AREA) * 10 >= largest) keep |= (labels == i);

    return ~keep(cv::boundingRect(keep));  // tight crop, dark letter on white
}

// Best whitelisted symbol (by confidence) Tesseract reads in `img`; 0 if none.
char readSymbol(tesseract::TessBaseAPI* api, const cv::Mat& img, tesseract::PageSegMode psm,
                float* conf) {
    api->SetPageSegMode(psm);
    api->SetImage(img.data, img.cols, img.rows, 1, (int)img.step);
    api->SetSourceResolution(300);
    char best = 0;
    *conf = 0;
    if (api->Recognize(nullptr) == 0) {
        std::unique_ptr<tesseract::ResultIterator> it(api->GetIterator());
        if (it) do {
            std::unique_ptr<char[]> s(it->GetUTF8Text(tesseract::RIL_SYMBOL));
            float c = it->Confidence(tesseract::RIL_SYMBOL);
            if (s && s[0] >= 'A' && s[0] <= 'Z' && !s[1] && c > *conf) { best = s[0]; *conf = c; }
        } while (it->Next(tesseract::RIL_SYMBOL));
    }
    api->Clear();
    return best;
}

// OCRs one cropped glyph; returns 1..26 for A..Z, 0 if nothing usable. Tesseract's LSTM
// model is unsteady on a lone character, so the glyph is read at a few sizes/margins as a
// single character and as a raw line, and the confidence-weighted vote wins.
int recognise(const cv::Mat& glyph) {
    tesseract::TessBaseAPI* api = tess();
    if (!api || glyph.empty()) return 0;
    float votes[26] = {0};
    for (int height : {32, 40, 48}) {
        cv::Mat g;
        double s = double(height) / glyph.rows;
        cv::resize(glyph, g, cv::Size(), s, s, s < 1 ? cv::INTER_AREA : cv::INTER_LINEAR);
        cv::threshold(g, g, 127, 255, cv::THRESH_BINARY);
        for (int pad : {8, 16}) {
            cv::Mat img;
            cv::copyMakeBorder(g, img, pad, pad, pad, pad, cv::BORDER_CONSTANT, cv::Scalar(255));
            for (auto psm : {tesseract::PSM_SINGLE_CHAR, tesseract::PSM_RAW_LINE}) {
                float conf;
                if (char c = readSymbol(api, img, psm, &conf)) votes[c - 'A'] += conf;
            }
        }
    }
    int best = int(std::max_element(votes, votes + 26) - votes);
    return votes[best] > 0 ? best + 1 : 0;
}

}  // namespace

LR_EXPORT void SetFilpImage(int flipFlag) {
    std::lock_guard<std::mutex> lock(g_mutex);
    g_flip = flipFlag;
}

LR_EXPORT void SetAffineCorrection(int flag, float* srcplist, float* dstplist, int dstImgWidth,
                                   int dstImgHeight) {
    std::lock_guard<std::mutex> lock(g_mutex);
    g_dstW = std::max(0, dstImgWidth);
    g_dstH = std::max(0, dstImgHeight);
    g_correct = false;
    g_transform = cv::Mat::eye(3, 3, CV_64F);
    if (flag == 0 || !srcplist || !dstplist) return;
    try {
        cv::Point2f src[4], dst[4];
        for (int i = 0; i < 4; ++i) {
            src[i] = {srcplist[2 * i], srcplist[2 * i + 1]};
            dst[i] = {dstplist[2 * i], dstplist[2 * i + 1]};
        }
        g_transform = cv::getPerspectiveTransform(src, dst);
        g_correct = true;
    } catch (...) {  // degenerate points: fall back to plain resize
        g_transform = cv::Mat::eye(3, 3, CV_64F);
    }
}

LR_EXPORT void AffineCorrectionImage(void* srcData, int srcWidth, int srcHeight, int flipFlag,
                                     void* dstData, uint8_t b_r, uint8_t b_g, uint8_t b_b,
                                     uint8_t b_a) {
    if (!srcData || !dstData || srcWidth <= 0 || srcHeight <= 0) return;
    std::lock_guard<std::mutex> lock(g_mutex);
    try {
        bool flip = g_flip || flipFlag;
        cv::Size size(g_dstW ? g_dstW : srcWidth, g_dstH ? g_dstH : srcHeight);
        cv::Mat src = wrap(srcData, srcWidth, srcHeight), out;
        if (flip) { cv::Mat up; cv::flip(src, up, 0); src = up; }  // caller buffer untouched
        if (g_correct)
            cv::warpPerspective(src, out, g_transform, size, cv::INTER_LINEAR, cv::BORDER_CONSTANT,
                                cv::Scalar(b_r, b_g, b_b, b_a));
        else
            cv::resize(src, out, size, 0, 0, cv::INTER_LINEAR);
        cv::Mat dst = wrap(dstData, size.width, size.height);
        if (flip) cv::flip(out, dst, 0); else out.copyTo(dst);
    } catch (...) {}
}

LR_EXPORT void DetectEdges(void* data, int srcWidth, int srcHeight, int flipFlag, double canny_p1,
                           double canny_p2, uint8_t e_r, uint8_t e_g, uint8_t e_b, uint8_t e_a,
                           uint8_t b_r, uint8_t b_g, uint8_t b_b, uint8_t b_a) {
    if (!data || srcWidth <= 0 || srcHeight <= 0) return;
    bool flip;
    { std::lock_guard<std::mutex> lock(g_mutex); flip = g_flip || flipFlag; }
    try {
        cv::Mat img = wrap(data, srcWidth, srcHeight), gray, edges;
        cv::cvtColor(img, gray, cv::COLOR_RGBA2GRAY);
        if (flip) cv::flip(gray, gray, 0);
        cv::Canny(gray, edges, canny_p1, canny_p2);
        if (flip) cv::flip(edges, edges, 0);
        img.setTo(cv::Scalar(b_r, b_g, b_b, b_a));
        img.setTo(cv::Scalar(e_r, e_g, e_b, e_a), edges);
    } catch (...) {}
}

LR_EXPORT void DetectLetters(void* srcData, int srcWidth, int srcHeight, uint8_t* lettersData,
                             uint8_t* colorsData, int dataSize) {
    if (!lettersData || !colorsData || dataSize <= 0) return;
    std::memset(lettersData, 0, dataSize);
    std::memset(colorsData, 0, dataSize);
    if (!srcData || srcWidth <= 0 || srcHeight <= 0) return;
    std::lock_guard<std::mutex> lock(g_mutex);
    try {
        // Unity buffers are bottom-up; OCR needs the picture upright (SetFilpImage(1) means
        // the caller's buffer is already top-down).
        cv::Mat rgb, hsv;
        cv::cvtColor(wrap(srcData, srcWidth, srcHeight), rgb, cv::COLOR_RGBA2RGB);
        if (!g_flip) cv::flip(rgb, rgb, 0);
        cv::cvtColor(rgb, hsv, cv::COLOR_RGB2HSV);  // H in 0..180

        cv::Mat lo, hi, red, blue;
        cv::inRange(hsv, cv::Scalar(0, 90, 60), cv::Scalar(10, 255, 255), lo);
        cv::inRange(hsv, cv::Scalar(165, 90, 60), cv::Scalar(180, 255, 255), hi);
        red = lo | hi;
        cv::inRange(hsv, cv::Scalar(95, 90, 50), cv::Scalar(130, 255, 255), blue);

        struct Card { int x, letter, color; };
        std::vector<Card> cards;
        const double minArea = std::max(400.0, srcWidth * srcHeight / 400.0);
        const cv::Mat* masks[2] = {&red, &blue};
        for (int c = 0; c < 2; ++c) {
            cv::Mat m;
            cv::morphologyEx(*masks[c], m, cv::MORPH_OPEN,
                             cv::getStructuringElement(cv::MORPH_RECT, {3, 3}));
            std::vector<std::vector<cv::Point>> contours;
            cv::findContours(m, contours, cv::RETR_EXTERNAL, cv::CHAIN_APPROX_SIMPLE);
            for (size_t i = 0; i < contours.size(); ++i) {
                if (cv::contourArea(contours[i]) < minArea) continue;
                cv::Rect r = cv::boundingRect(contours[i]);
                cv::Mat shape = cv::Mat::zeros(r.size(), CV_8U);
                cv::drawContours(shape, contours, (int)i, cv::Scalar(255), cv::FILLED,
                                 cv::LINE_8, cv::noArray(), 0, -r.tl());
                cv::Mat color = (*masks[c])(r).clone();
                // Straighten a tilted card (up to 45 degrees) so the letter is upright.
                cv::RotatedRect box = cv::minAreaRect(contours[i]);
                float angle = std::remainder(box.angle, 90.0f);
                if (std::abs(angle) > 2) {
                    cv::Mat rot = cv::getRotationMatrix2D(box.center - cv::Point2f(r.tl()), angle, 1);
                    cv::Mat s2, c2;
                    cv::warpAffine(shape, s2, rot, shape.size(), cv::INTER_NEAREST);
                    cv::warpAffine(color, c2, rot, color.size(), cv::INTER_NEAREST);
                    shape = s2;
                    color = c2;
                }
                int letter = recognise(letterImage(shape, color));
                if (letter) cards.push_back({r.x + r.width / 2, letter, c + 1});
            }
        }
        std::sort(cards.begin(), cards.end(), [](const Card& a, const Card& b) { return a.x < b.x; });
        size_t n = std::min(cards.size(), (size_t)(dataSize - 1));
        for (size_t i = 0; i < n; ++i) {
            lettersData[i] = (uint8_t)cards[i].letter;
            colorsData[i] = (uint8_t)cards[i].color;
        }
    } catch (...) {
        std::memset(lettersData, 0, dataSize);
        std::memset(colorsData, 0, dataSize);
    }
}
